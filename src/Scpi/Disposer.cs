/*
 * Wraps an action so that each Dispose call runs it.
 */
using System;

namespace Agilent.SS.Host.Compact.Scpi
{
    public class Disposer : IDisposable
    {
        private Action m_disposeMethod;

        public Disposer(Action disposeMethod)
        {
            m_disposeMethod = disposeMethod;
        }

        public void Dispose()
        {
            m_disposeMethod();
        }
    }
}
