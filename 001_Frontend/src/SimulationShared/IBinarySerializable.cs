using System.IO;

namespace SimulationShared
{
	/// <summary>
	/// Simulation data read from the server's binary stream, in the field order of each type.
	/// </summary>
	public interface IBinarySerializable
	{
		void ReadBinaryStream(BinaryReader _reader);
	}
}
