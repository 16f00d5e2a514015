namespace SimulationShared.Combat.DebugTrace
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// Implementation of the output representation of tracer outputs. Collects all output data into
    /// a memory stream.
    /// </summary>
    public class StreamOutputTracer : ITraceHandler
    {
        private MemoryStream m_MemStream;

        /// <summary>
        /// Convenience writer obtained from the memory stream.
        /// </summary>
        private BinaryWriter m_Writer;

        /// <summary>
        /// Creates a new instance of the StreamOutputTracer-class with an initial memory stream
        /// buffer size of 8192 bytes.
        /// </summary>
        public StreamOutputTracer()
        {
            // 8192 is only the initial capacity; the stream grows as needed.
            this.m_MemStream = new MemoryStream(8192);
            this.m_Writer = new BinaryWriter(this.m_MemStream, Encoding.UTF8);
        }

        /// <summary>
        /// Extracts the trace from the memory stream and returns is as a byte array of message data.
        /// </summary>
        /// <returns>A complete array containing all the tracer messages as byte array.</returns>
        public byte[] GetTrace()
        {
            // Returns a copy of everything written so far, and tracing may continue afterwards.
            return this.m_MemStream.ToArray();
        }

        /// <summary>
        /// Writes the step as Int64 followed by the checksum as UInt64.
        /// </summary>
        public void TraceStep(long _iStep, ulong _iChecksum)
        {
            // Each step adds a 16-byte record, an Int64 step followed by a UInt64 checksum.
            this.m_Writer.Write(_iStep);
            this.m_Writer.Write(_iChecksum);
            // Flushing means GetTrace, which reads the memory stream directly, sees every record.
            this.m_Writer.Flush();
        }
    }
}
