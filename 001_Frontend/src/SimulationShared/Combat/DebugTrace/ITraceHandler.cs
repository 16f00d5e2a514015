namespace SimulationShared.Combat.DebugTrace {
  public interface ITraceHandler {
    /// <summary>
    /// Returns the trace data collected so far as bytes.
    /// </summary>
    byte[] GetTrace();

    /// <summary>
    /// Appends the state checksum the simulation computed for one combat step.
    /// </summary>
    void TraceStep(long _iStep, ulong _iChecksum);
  }
}
