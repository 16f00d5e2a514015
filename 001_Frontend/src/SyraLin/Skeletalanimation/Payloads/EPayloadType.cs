/*
 * Skeletal animation payload kinds; only Sound, numbered 1, exists.
 */
namespace SyraLin.Skeletalanimation.Payloads {
  public enum EPayloadType { Sound = 1 }
}
