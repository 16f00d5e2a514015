namespace SyraLin.Draw
{
    /// <summary>
    /// Names of the render pass slots the views register on their scene (RegisterRenderPass):
    /// slot 0 "COLOR" draws the lit scene, slot 1 "SHADOW" the shadow casters.
    /// </summary>
    public static class Material
    {
        public static class EPass
        {
            public const int NormalMap = 0;
            public const int Shadow = 1;
        }
    }
}
