namespace Assets.Code.Utils
{
    // from StackOverflow this is a nice, less verbose way of declaring and then handling a callback once and never handling 
    // it in the future, useful as a means to pass this delegate around through components or widgets to something else for some follow up processing
    public delegate void LightweightListener<Argument1>(Argument1 argument1);
    /// <summary>
    /// The same delegate name with a second argument, so listeners can receive two values.
    /// </summary>
    public delegate void LightweightListener<Argument1, Arguement2>(Argument1 argument1, Arguement2 argument2);
}
