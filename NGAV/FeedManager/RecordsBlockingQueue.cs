/*
 * Buffers records in a BlockingCollection and passes them to the supplied callback on one
 * background task, which the constructor starts through Run. Enqueue adds a record only while the
 * queue is started and holds fewer than Constants.BlockingQueueCountLimit items, so records are
 * dropped before Start, after Stop or when the queue is full. The consumer keeps taking records
 * while stopped but discards them instead of calling the callback. Dispose stops the queue and
 * completes adding, which ends the consumer loop; the task then disposes the collection.
 */
using NGAV.Const;
using NGAV.Logging;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace NGAV.FeedManager
{
    public class RecordsBlockingQueue<T>
    {
        static Type _source = typeof(RecordsBlockingQueue<T>);
        BlockingCollection<T> _queue = new BlockingCollection<T>();
        private Action<T> _recordProcessing;
        /// <summary>
        /// Gate read by both Enqueue and the consumer task; false until Start, and reset by Stop
        /// and when the consumer ends.
        /// </summary>
        bool _started;

        public RecordsBlockingQueue(Action<T> recordProcessing)
        {
            _recordProcessing = recordProcessing;
            // The consumer runs from construction on, so records queued after Start are processed
            // without any further call.
            Run();
        }
        public void Dispose()
        {
            Stop();
            // Once adding is completed, a Take blocked on an empty collection throws
            // InvalidOperationException, which the consumer treats as its exit signal.
            _queue.CompleteAdding();
        }
        public void Start()
        {
            Logger.Instance.Log(LogLevel.Info, _source, "queueu started", new object[0]);
            _started = true;
        }
        public void Stop()
        {
            _started = false;
            Logger.Instance.Log(LogLevel.Info, _source, "queueu stopped", new object[0]);
        }
        public void Run()
        {
            Task.Run(() =>
            {
                // Checked only between records, so the loop ends at its next pass after
                // CompleteAdding even if records are still queued.
                while (!_queue.IsAddingCompleted)
                {
                    try
                    {
                        T rec = _queue.Take();
                        // Records taken while stopped are consumed and lost, not kept for a later
                        // Start.
                        if (_started)
                            _recordProcessing(rec);
                    }
                    catch (InvalidOperationException) when (_queue.IsAddingCompleted)
                    {
                        // The when filter limits this exit to the completed-adding case; any other
                        // InvalidOperationException falls to the logging handler below.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // A failing callback is logged and the loop goes on with the next record.
                        Logger.Instance.Log(LogLevel.Error, _source, ex.ToString(), new object[0]);
                    }
                }
                _queue.Dispose();
                _started = false;
                Logger.Instance.Log(LogLevel.Info, _source, "queueu disposed", new object[0]);
            });
        }
        public void Enqueue(T rec)
        {
            try
            {
                // A stopped or full queue drops the record without logging it.
                if (_started && _queue.Count < Constants.BlockingQueueCountLimit)
                {
                    _queue.Add(rec);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(LogLevel.Error, _source, ex.ToString(), new object[0]);
            }
        }
        public bool isEmpty()
        {
            // Counts only waiting records, not one the consumer is processing.
            return _queue.Count == 0;
        }
    }
}
