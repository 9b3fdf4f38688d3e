/*
 * Lists benchmark problems as one enum of 30 members: single shifted or rotated functions first,
 * then six hybrid functions, then eight composition functions.
 */
namespace AdaptiveDeNet.Functions {
    /// <summary>
    /// Members take default int values in declaration order, 0 for the first through 29 for the
    /// last, so inserting or reordering a member renumbers every later one.
    /// </summary>
    enum CEC14Functions {
        Rotated_High_Conditioned_Elliptic,
        Rotated_Bent_Cigar,
        Rotated_Discus,
        Shifted_and_Rotated_Rosenbrock,
        Shifted_and_Rotated_Ackley,
        Shifted_and_Rotated_Weierstrass,
        Shifted_and_Rotated_Griewank,
        Shifted_Rastrigin,
        Shifted_and_Rotated_Rastrigin,
        Shifted_Schwefel,
        Shifted_and_Rotated_Schwefel,
        Shifted_and_Rotated_Katsuura,
        Shifted_and_Rotated_HappyCat,
        Shifted_and_Rotated_HGBat,
        Shifted_and_Rotated_Expanded_Griewank_plus_Rosenbrock,
        Shifted_and_Rotated_Expanded_Scaffer,
        Hybrid_Function_1,
        Hybrid_Function_2,
        Hybrid_Function_3,
        Hybrid_Function_4,
        Hybrid_Function_5,
        Hybrid_Function_6,
        Composition_Function_1,
        Composition_Function_2,
        Composition_Function_3,
        Composition_Function_4,
        Composition_Function_5,
        Composition_Function_6,
        Composition_Function_7,
        Composition_Function_8,
    }
}
