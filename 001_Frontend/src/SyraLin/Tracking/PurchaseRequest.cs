/*
 * Callbacks that ask for a reward or a purchase of an item and answer through a bool result.
 */
using System;
namespace SyraLin.Tracking {
  public delegate void RewardRequest(string item, int count, Action<bool> result);
  public delegate void PurchaseRequest(string item, Action<bool> result);
}
