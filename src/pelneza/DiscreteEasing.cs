/*
 * Snaps progress down to steps of 0.05, so 0.37 becomes 0.35.
 */
using Avalonia.Animation.Easings;

namespace pelneza
{
    public class DiscreteEasing : Easing
    {
        public override double Ease(double progress)
        {
            return ((int)(progress / 0.05)) * 0.05;
        }
    }
}
