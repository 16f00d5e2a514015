/*
 * Sound channel whose volume and mute state can only be set.
 */
namespace SyraLin.Sound {
  public interface IChannel {
    float Volume { set; }
    bool Mute { set; }
  }
}
