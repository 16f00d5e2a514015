/*
 * Int-coded frame modes: no compression, LZ4 or LZ4HC, plus keep-alive and no-session codes.
 */
namespace SyraLin.Network {
  public enum CompressionMode:int{
    None = 0x00,
    LZ4 = 0x01,
    LZ4HC = 0x02,
    KeepAlive = 0x0E,
    NoSession = 0x0F
  }
}
