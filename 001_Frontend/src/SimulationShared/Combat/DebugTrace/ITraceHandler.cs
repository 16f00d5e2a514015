namespace SimulationShared.Combat.DebugTrace {
  public interface ITraceHandler {
    /// <summary>
    /// Returns the trace data collected so far as bytes.
    /// </summary>
    byte[] GetTrace();
  }
}
