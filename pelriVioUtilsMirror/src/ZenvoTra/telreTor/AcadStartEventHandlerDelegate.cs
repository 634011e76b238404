/*
 * Has the same signature as WaitOrTimerCallback: a state object and a timed-out flag.
 */
using System;

namespace ZenvoTra.telreTor
{
    internal delegate void AcadStartEventHandlerDelegate(Object stateInfo, bool timedOut);
}
