/*
 * Defines an enum of three word pairs: pass/fail, yes/no and true/false.
 */
using System.Diagnostics.CodeAnalysis;

namespace Core.Extensions;

public enum BoolStringVariation
{
    
    PassFail,

    
    YesNo,

    
    TrueFalse
}
