/*
 * Flags enum whose members are powers of two, so several results can be combined with bitwise OR.
 * For example, NoOffenseUnits | MissingResource = 4 | 8 = 12, and each bit can be tested on its
 * own.
 */
using System;
using SimulationShared;

namespace Frontend.DataExtensions
{
    [Flags]
    public enum EPlayerAttackValidation
    {
        /// <summary>
        /// Ok is 1, not 0, so a value of 0 names no member.
        /// </summary>
        Ok                              = 1,
        Invalid                         = 2,
        NoOffenseUnits                  = 4,
        MissingResource                 = 8,
        BaseIsAttacked                  = 16,
        OutOfAllianceRange              = 32,
        Protected                       = 64,
        UnderAttack                     = 128,
        AttackJustFinished              = 256,
        PlayerOwnsTarget                = 512,
        AllianceOwnsTarget              = 1024,
        OutOfFuelRodRange               = 2048,
        OutOfAttackRange                = 4096,
        MissingCommandPoints            = 8192,
        BossLevelTooHigh                = 16384,
    }
}
