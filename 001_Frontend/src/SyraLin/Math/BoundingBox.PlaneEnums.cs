/*
 * Outcomes of plane tests: how something meets a plane, and where it lies relative to it.
 */
using System;

namespace SyraLin.Math {
  public enum PlaneIntersection {
    PARALLEL, 
    INTERSECT, 
    IN_PLANE, 
    NOT_INTERSECT
  }

  public enum PointPlanePosition {
    FRONT, INSIDE, BACK, INTERSECTS
  }
}
