/*
 * Runs a one-argument callback on its own named thread, with a timer that aborts that thread when
 * the timeout passes. Success is reported through ActionComplete and failure or abort through
 * ErrorReceived, each given the callback's parameter. AsyncStart creates the thread, timer and
 * MethodContainer and records the thread and its timer in a dictionary locked on itself.
 * ThreadStart runs the callback, then stops and disposes the timer and removes the entry. Dispose
 * aborts every thread still recorded there.
 */
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System;

namespace SmsServer.Utility
{
    /// <summary>
    /// Run an Action in async mode with timeout supervisioned.
    /// </summary>
    public class AsyncRunner : IDisposable
    {
        public event Action<object, Exception> ErrorReceived;
        public event Action<object> ActionComplete;
        public delegate void OneParamFunction(object param);
        /// <summary>
        /// Entries are added in AsyncStart and removed by each thread itself at the end of
        /// ThreadStart. Every access locks this dictionary.
        /// </summary>
        private Dictionary<Thread, Timer> m_Threads;

        private int m_DefaultTimeout;

        public int DefaultTimeout
        {
            get { return m_DefaultTimeout; }
            private set { m_DefaultTimeout = value; }
        }

        /// <summary>
        /// Timeout.Infinite means the timer never fires, so threads started with this default are
        /// never aborted by a timeout.
        /// </summary>
        public AsyncRunner() : this(Timeout.Infinite) { }

        public AsyncRunner(int defaultTimeout)
        {
            DefaultTimeout = defaultTimeout;
            m_Threads = new Dictionary<Thread, Timer>();
        }

        public void AsyncStart(OneParamFunction function, object parameter)
        {
            AsyncStart(function, parameter, DefaultTimeout);
        }

        /// <summary>
        /// The timeout is in milliseconds and is used as both the timer's due time and its period.
        /// </summary>
        public void AsyncStart(OneParamFunction function, object parameter, int timeout)
        {
            Thread methodThread = new Thread(ThreadStart);

            methodThread.Name = "Async runner " + function.Method.Name;

            // Start a timer that aborts the thread when the timeout expires.
            Timer tmr = new Timer(TimerTick, methodThread, timeout, timeout);

            MethodContainer method = new MethodContainer(function, parameter, methodThread, tmr);

            // Added before the start, so a function that ends at once finds its entry to remove.
            lock (m_Threads)
                m_Threads.Add(methodThread, tmr);

            methodThread.Start(method);
        }

        /// <summary>
        /// Runs on a timer thread, and any exception from Abort is swallowed so that the timer
        /// callback itself does not throw.
        /// </summary>
        private void TimerTick(object state)
        {
            try
            {
                Thread thread = (Thread)state;
                thread.Abort();
            }
            catch (Exception) { }
        }

        private void ThreadStart(object method)
        {
            bool stopFlag = false;
            object stopFlagLocker = new object();

            MethodContainer container = (MethodContainer)method;
            
            try
            {
                // ActionComplete fires only if the callback returns without throwing. An exception
                // from an ActionComplete handler is caught below and reported through
                // ErrorReceived.
                container.Function(container.FunctionParameter);

                if (ActionComplete != null)
                    ActionComplete(container.FunctionParameter);

            }
            catch (ThreadAbortException)
            {
                // An abort from the timer and an abort from Dispose both land here, so both are
                // reported as a TimeoutException. The abort is cancelled so that the cleanup
                // below still runs; the thread ends right after it.
                Thread.ResetAbort();
                if (ErrorReceived != null)
                    ErrorReceived(container.FunctionParameter, new TimeoutException());
            }
            catch (Exception ex)
            {
                // Any other exception from the callback reaches subscribers unchanged, paired with
                // the original parameter.
                if (ErrorReceived != null)
                    ErrorReceived(container.FunctionParameter, ex);
            }

            lock (stopFlagLocker)
            {
                if (stopFlag)
                    return;
                else
                    stopFlag = true;
            }

            // Errors during cleanup are swallowed, because the result has already been reported by
            // this point.
            try
            {
                // Kill the thread timer.
                Timer threadTimer = container.ThreadTimer;

                threadTimer.Change(Timeout.Infinite, Timeout.Infinite);

                // Dispose the timer.
                threadTimer.Dispose();

                // Remove Thread from Threads Collection.
                lock (m_Threads)
                    m_Threads.Remove(Thread.CurrentThread);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Copies the keys under the lock and aborts the threads outside it, so each aborted thread
        /// can take the lock to remove its own entry. Timers are not disposed here; each thread's
        /// cleanup releases its own.
        /// </summary>
        public void Dispose()
        {
            Thread[] threadsArray;
            lock (m_Threads)
                threadsArray = m_Threads.Keys.ToArray();

            for (int i = 0; i < threadsArray.Length; i++)
	        {
                if (threadsArray[i].IsAlive)
		            threadsArray[i].Abort();
	        }
        }

        /// <summary>
        /// Carries the callback, its parameter, its thread and its timer into ThreadStart as the
        /// single object that Thread.Start can pass.
        /// </summary>
        private class MethodContainer
        {
            private OneParamFunction m_Function;
            private object m_FunctionParameter;
            private Thread m_MethodThread;
            private Timer m_ThreadTimer;


            public OneParamFunction Function
            {
                get { return m_Function; }
                private set { m_Function = value; }
            }

            public object FunctionParameter
            {
                get { return m_FunctionParameter; }
                private set { m_FunctionParameter = value; }
            }

            public Thread MethodThread
            {
                get { return m_MethodThread; }
                private set { m_MethodThread = value; }
            }

            public Timer ThreadTimer
            {
                get { return m_ThreadTimer; }
                private set { m_ThreadTimer = value; }
            }

            public MethodContainer(OneParamFunction function, object functionParameter, Thread methodThread, Timer tmr)
            {
                this.m_Function = function;
                this.m_FunctionParameter = functionParameter;
                this.m_MethodThread = methodThread;
                this.m_ThreadTimer = tmr;
            }
        }
    }
}
