namespace SimulationShared.Combat.DebugTrace
{
    /// <summary>
    /// Central trace collection class.
    /// </summary>
    /// <remarks>
    /// Provides an abstraction from the output representation by storing a reference to a trace handler.
    /// </remarks>
    public class Tracer
    {
        /// <summary>
        /// Gets the trace handler of this tracer.
        /// </summary>
        /// <value>The trace handler of this tracer.</value>
        public ITraceHandler TraceHandler { get; private set; }

        /// <summary>
        /// Creates a new instance of the Tracer-class.
        /// </summary>
        /// <param name="_handler">Trace handler to use, e.g. StreamOutputTracer.</param>
        public Tracer(ITraceHandler _handler)
        {
            // A null handler is accepted here; TraceStep then throws NullReferenceException.
            this.TraceHandler = _handler;
        }

        /// <summary>
        /// Records the checksum of one simulated step with the trace handler.
        /// </summary>
        public void TraceStep(long _iStep, ulong _iChecksum)
        {
            // Forwards the values unchanged; the handler decides the output format.
            this.TraceHandler.TraceStep(_iStep, _iChecksum);
        }
    }
}
