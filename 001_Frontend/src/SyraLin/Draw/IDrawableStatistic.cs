/*
 * Internal interface whose implementers add their figures to a DrawStatistic.
 */
using SyraLin.ToolSupport.Draw;

namespace SyraLin.Draw
{
    internal interface IDrawableStatistic
    {
        void AddToStatistic(DrawStatistic statistic);
    } 
}
