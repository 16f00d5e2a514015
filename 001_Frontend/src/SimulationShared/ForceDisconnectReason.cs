/*
 * Why a client was forcibly disconnected, with Unknown at 0.
 */
namespace SimulationShared
{
  public enum ForceDisconnectReason
  {
    Unknown = 0,
    OtherClient = 1,
    SimulationOffline = 2,
    UserBannedPermanently = 3,
    UserBannedTemporarily = 4
  }
}
