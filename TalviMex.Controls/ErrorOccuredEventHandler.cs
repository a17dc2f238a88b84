/*
 * Handler signature reporting an exception with a position, a primitive value and its evaluable
 * region.
 */
using System;
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public delegate void ErrorOccuredEventHandler(Exception e, int position, IPrimitive value, RegionEvaluable sender);
}
