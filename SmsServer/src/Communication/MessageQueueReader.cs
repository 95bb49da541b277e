/*
 * Generic producer/consumer queue. AddMessage enqueues an item and signals an AutoResetEvent. A
 * named thread, started by the constructor, waits on that event and dequeues items one at a time.
 * It raises MessageReceived for each item outside the lock. An optional System.Timers timer is
 * stopped while the thread drains the queue and restarted once the queue is empty, so TimedOut
 * marks an idle stretch. The queue object is also the lock taken by AddMessage, the Timeout
 * setter, the reader thread, Stop and Dispose. Stop and Dispose end the thread with Thread.Abort,
 * which the thread absorbs.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Timers;
using Timer = System.Timers.Timer;

namespace SmsServer.Communication
{
    public class MessageQueueReader<T> : IDisposable
    {
        #region Events

        /// <summary>
        /// Raised on the reader thread once per dequeued item, in queue order, with no lock held.
        /// </summary>
        public event QueueReceivedMessageDelegate<T> MessageReceived;

        /// <summary>
        /// Raised from the timer's own thread, with this reader rather than the timer as the
        /// sender.
        /// </summary>
        public event ElapsedEventHandler TimedOut;

        #endregion

        #region PublicProperties

        public string QueueName
        {
            get { return m_queueName; }
        }

        /// <summary>
        /// Reads back whole seconds by truncating the timer interval, so 2500 ms gives 2; with no
        /// timer it gives 0.
        /// </summary>
        public int Timeout
        {
            get
            {
                if (m_timerTimeOut == null)
                    return 0;
                else
                    return (int)(m_timerTimeOut.Interval / 1000);
            }
            // Zero removes the timer. A positive value re-arms an existing timer or creates one,
            // and starts it at once. A negative value matches no branch and changes nothing. The
            // setter runs under the queue lock so it cannot race the reader thread's Stop and
            // Start calls on the same timer.
            set
            {
                lock (m_msgsQueue)
                {
                    if (value == 0 && m_timerTimeOut != null)
                    {
                        m_timerTimeOut.Stop();
                        m_timerTimeOut.Dispose();
                        m_timerTimeOut = null;
                    }
                    else if (value > 0 && m_timerTimeOut != null)
                    {
                        m_timerTimeOut.Stop();
                        m_timerTimeOut.Interval = value * 1000;
                        m_timerTimeOut.Start();
                    }
                    else if (value > 0 && m_timerTimeOut == null)
                    {
                        m_timerTimeOut = new Timer(value * 1000);
                        m_timerTimeOut.Elapsed += m_timerTimeOut_Elapsed;
                        m_timerTimeOut.Start();
                    }
                }
                }
        }

        #endregion

        #region PrivateMethods

        Thread m_queueThread;
        /// <summary>
        /// Serves as both the buffer and the lock object; when a queue is passed to the
        /// constructor, any other code using that queue shares the lock.
        /// </summary>
        Queue<T> m_msgsQueue;
        Timer m_timerTimeOut;
        /// <summary>
        /// Signalled by AddMessage, so the reader sleeps only while nothing has been added since
        /// its last drain.
        /// </summary>
        AutoResetEvent m_ready;

        void m_timerTimeOut_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (TimedOut != null)
                foreach (ElapsedEventHandler ev in TimedOut.GetInvocationList())
                    ev(this, e);
        }

        /// <summary>
        /// With forceStop false, the lock is taken first, so the reader thread is aborted only
        /// while outside its locked sections and never partway through a Dequeue or a timer call.
        /// </summary>
        public void Stop(bool forceStop)
        {
            if (m_queueThread != null && m_queueThread.IsAlive)
                if (forceStop)
                    m_queueThread.Abort();
                else
                    lock (m_msgsQueue)
                        m_queueThread.Abort();
        }

        /// <summary>
        /// Each call creates a new thread named after the queue and replaces the stored reference;
        /// the constructor already calls this once.
        /// </summary>
        public void Start()
        {
            m_queueThread = new Thread(ReadQueueThread);
            m_queueThread.Name = m_queueName;
            m_queueThread.Start();
        }

        public void AddMessage(T message)
        {
            // Enqueue and Set happen together under the lock, so the reader cannot find the queue
            // empty and Reset the event between them, missing the item.
            lock (m_msgsQueue)
            {
                m_msgsQueue.Enqueue(message);
                m_ready.Set();
            }
        }

        private void ReadQueueThread()
        {
            try
            {

                while (true)
                {
                    m_ready.WaitOne();
                    // The idle countdown is paused while a batch is being delivered.
                    lock (m_msgsQueue)
                        if (m_timerTimeOut != null)
                            m_timerTimeOut.Stop();

                    T received;
                    while (true)
                    {
                        lock (m_msgsQueue)
                        {
                            // Reset only here, under the lock, so a message added after this
                            // check still signals the next WaitOne.
                            if (m_msgsQueue.Count <= 0)
                            {
                                m_ready.Reset();
                                break;
                            }
                            received = m_msgsQueue.Dequeue();
                        }

                        // Notifying received message (not locked)
                        if (MessageReceived != null)
                            foreach (QueueReceivedMessageDelegate<T> ev in MessageReceived.GetInvocationList())
                                ev(received);
                    }
                    // Restarting after each drain makes TimedOut fire after Timeout seconds with
                    // no messages. The timer is used under the lock that Timeout and Dispose take.
                    lock (m_msgsQueue)
                        if (m_timerTimeOut != null)
                            m_timerTimeOut.Start();
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Items already in rawMessages stay unread until the first AddMessage signals the event,
        /// because the event starts unsignalled. The timer is created but not started, so TimedOut
        /// can fire only after a first drain or after Timeout is set.
        /// </summary>
        public MessageQueueReader(Queue<T> rawMessages, string queueName, bool timeOut, int secondsToTimeOut)
        {
            m_msgsQueue = rawMessages;
            m_ready = new AutoResetEvent(false);
            m_queueName = queueName;
            Start();
            if (timeOut)
            {
                m_timerTimeOut = new Timer(secondsToTimeOut * 1000);
                m_timerTimeOut.Elapsed += m_timerTimeOut_Elapsed;
            }
        }

        public MessageQueueReader(string queueName)
            : this(new Queue<T>(), queueName, false, 0)
        { }

        public MessageQueueReader(string queueName, bool timeOut, int secondsToTimeOut)
            : this(new Queue<T>(), queueName, timeOut, secondsToTimeOut)
        { }

        #endregion

        #region Destructor

        string m_queueName;

        /// <summary>
        /// Finalization falls back to Dispose, so the thread is aborted and the timer released even
        /// if Dispose was never called.
        /// </summary>
        ~MessageQueueReader()
        {
            Dispose();
        }

        #endregion

        #region Dispose =)

        /// <summary>
        /// Under the queue lock, this aborts the reader, disposes the timer and discards any items
        /// not yet delivered.
        /// </summary>
        public void Dispose()
        {
            lock (m_msgsQueue)
            {
                Stop(true);
                if (m_timerTimeOut != null)
                    m_timerTimeOut.Dispose();
                if (m_msgsQueue != null)
                    m_msgsQueue.Clear();
            }
        }
        #endregion
    }
}
