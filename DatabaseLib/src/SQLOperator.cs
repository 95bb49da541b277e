/*
 * Lists six comparison operators, from equal through greater-or-equal to unequal.
 */
using System;

namespace DatabaseLib
{
    public enum SQLOperator { EQUAL, LESS, LESS_EQUAL, GREATER, GREATER_EQUAL, UNEQUAL }
}
