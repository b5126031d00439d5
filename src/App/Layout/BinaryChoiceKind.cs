/*
 * Internal int-backed enum with two members, valued 0 and 1.
 */
#pragma warning disable 1591

namespace App.Layout
{
    internal enum BinaryChoiceKind : int {
        
        BinaryZero = 0,
        
        BinaryOne = 1,
    }
}

#pragma warning restore 1591
