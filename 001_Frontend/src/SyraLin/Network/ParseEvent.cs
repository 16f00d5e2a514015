/*
 * Callback that parses a byte buffer starting at a given offset.
 */
namespace SyraLin.Network
{
  public delegate void ParseEvent(byte[] data, int offet);
}
