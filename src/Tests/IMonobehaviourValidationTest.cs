/*
 * Single test entry point for validating serialized fields.
 */
namespace Assets.Code.Tests
{
    public interface IMonobehaviourValidationTest
    {
        void SerializedFieldValidationTest();
    }
}
