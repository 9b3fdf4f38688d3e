/*
 * Objective contract: Feval returns the function's value at point x.
 */
namespace AdaptiveDeNet
{
    public interface Function
    {
        double Feval(double[] x);
    }
}
