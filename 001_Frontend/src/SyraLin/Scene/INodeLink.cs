/*
 * Link to a parent node that computes a child's coordinates from its local ones.
 */
using SyraLin.Math;

namespace SyraLin.Scene {
  public interface INodeLink {
    Node Parent { get; }
    CoordinateSystem CalculateChildCoordinates(CoordinateSystem childLocal);
    void Reset();
  }
}
