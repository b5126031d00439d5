/*
 * Public int-backed enum of six contiguous states, 0 through 5; casts can still produce other
 * integers.
 */
#pragma warning disable 1591

namespace App.Layout
{
    public enum SixStateKind : int {
        
        StateZero = 0,
        
        StateOne = 1,
        
        StateTwo = 2,
        
        StateThree = 3,
        
        StateFour = 4,
        
        StateFive = 5,
    }
}

#pragma warning restore 1591
