/*
 * Returns its flags as a list of strings.
 */
using System.Collections.Generic;

namespace Assets.Code.Utils
{
    public interface IFlagContainer
    {
        List<string> GetFlags();
    }
}
