/*
 * Internal contract with the same members as IParallelStrategy; rand1exp implements this one.
 */
using AdaptiveDeNet.RAND;

namespace AdaptiveDeNet.DifferentialEvolution.Common
{
    internal interface IStrategy
    {
        void InitParams(double _F, double _Cr, int _dim, int _N, double[] _lowerBound, double[] _upperBound, Rand _nRand);
        Member GetTrial(Member[] mainPop, int targetIndex);
        Member GetTrial(Member[] mainPop, int targetIndex, RngStream stream);

    }
}
