/*
 * Byte-coded channel kinds; Story sits at 0xC8, apart from the 0x00–0x06 run.
 */
namespace Messenger.Shared
{
  public enum EChannelType : byte
  {
    Global = 0x00,
    ConversationChannel = 0x01,
    GroupChannel = 0x02,
    AllianceChannel = 0x03,
    AllianceInvitationChannel = 0x04,
    AllianceOfficerChannel= 0x05,
    CombatReportChannel = 0x06,
    Story = 0xC8,
  }
}
