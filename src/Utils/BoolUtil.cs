namespace Assets.Code.Utils
{
    public static class BoolUtil
    {
        /// <summary>
        /// 1 for true and 0 for false, so conditions can be combined with bit operators.
        /// </summary>
        public static int BoolToBit(bool value)
        {
            return value ? 1 : 0;
        }
    }
}
