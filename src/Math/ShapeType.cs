namespace Assets.Code.Math
{
    /// <summary>
    /// Shape kinds to choose from: sphere, cone or ellipsoid.
    /// </summary>
    public enum ShapeType
    {
        SPHERE,
        CONE,
        ELLIPSOID
    }
}
