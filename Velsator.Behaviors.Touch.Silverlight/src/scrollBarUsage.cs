/*
 * Flags for which scroll bars are in use; OR values for both.
 */
using System;

namespace Velsator.Behaviors.Touch.Silverlight 
{
    [Flags]
    public enum scrollBarUsage { NotInUse=0, VerticalBar=1, HorizontalBar=2};
}
