using System;

namespace DatabaseLib
{
    /// <summary>
    /// Not referenced by the code in this file.
    /// </summary>
    public enum SQLOperator { EQUAL, LESS, LESS_EQUAL, GREATER, GREATER_EQUAL, UNEQUAL }
}
