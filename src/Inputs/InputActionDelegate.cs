/*
 * Callback signature for input actions; it passes the action name and the action's values.
 */
namespace Assets.Code.Inputs
{
    public delegate void InputActionDelegate(string actionName, InputActionDelegateValues values);
}
