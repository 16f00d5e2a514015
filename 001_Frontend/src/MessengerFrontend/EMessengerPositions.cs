namespace MessengerFrontend {
  /// <summary>
  /// Side of the anchor point a context menu opens to (see UpdateContextPosition).
  /// </summary>
  public enum EContextPosition {
    Center,
    Top,
    TopRight,
    Right,
    BottomRight,
    Bottom,
    BottomLeft,
    Left,
    TopLeft
  }

  /// <summary>
  /// Side of the anchor point a tooltip opens to (see UpdateTooltipPosition).
  /// </summary>
  public enum ETooltipPosition {
    Center,
    Top,
    TopRight,
    Right,
    BottomRight,
    Bottom,
    BottomLeft,
    Left,
    TopLeft
  }
}
