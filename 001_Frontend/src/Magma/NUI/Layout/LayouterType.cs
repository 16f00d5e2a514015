/*
 * Names eight layout strategies, from canvas and boxes to grid and flow.
 */
namespace Magma.NUI.Layout
{
    public enum LayouterType
    {
        Canvas,
        HBox,
        VBox,
        Radial,
        Grid,
        Stack,
        Flow,
        VFlow,
    }
}
