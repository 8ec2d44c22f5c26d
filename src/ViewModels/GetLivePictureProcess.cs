/*
 * Streams live frames for one camera into a WPF Image, which becomes the visual of the device's
 * VbrushFill brush. Run starts two threads that share a concurrent queue. One thread keeps asking
 * the server for pictures over its own Thrift session and enqueues them. The other dequeues each
 * picture, decodes it on the dispatcher and paces itself by the picture's Fps. Both loops run
 * while the interlocked IsRun flag is set; Stop only clears the flag, StopWait also joins both
 * threads, and Run calls StopWait first so only one pair of threads runs at a time.
 */
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Helpers;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Класс, управляющий получением онлайн видео
    /// </summary>
    public class GetLivePictureProcess : ViewModelBase
    {
        private Image m_picture;

        protected ImageSource _imageSource;
        protected DeviceVM _device;
        /// <summary>
        /// Kept as an int so IsRun can set it with Interlocked.Exchange; any nonzero value keeps
        /// both worker loops going.
        /// </summary>
        protected volatile int _isRun = 0;

        private Thread t1, t2;
        private int _ipr_error_count = 0;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="device"></param>
        public GetLivePictureProcess(DeviceVM device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            _device = device;
            // The Image is created on the UI thread and the constructor waits for it, so m_picture
            // exists before any draw thread or caller touches it.
            HelperFunc.RunInDispatcherWait(() =>
            {
                m_picture = new Image();
                _device.VbrushFill.Visual = m_picture;
            }, DispatcherPriority.Loaded);
        }

        protected override void OnDispose(bool disposing)
        {
            if (!disposed)
            {
                // Joins both worker threads before base disposal, so both loops have exited by
                // then.
                StopWait();
                base.OnDispose(disposed);
                disposed = true;
            }
        }

        /// <summary>
        /// Указатель на рисуемое изображение
        /// </summary>
        public Image Picture
        {
            get { return m_picture; }
        }

        /// <summary>
        /// Девайс 
        /// </summary>
        public DeviceBaseVM Device
        {
            get { return _device; }
        }

        /// <summary>
        /// Очередь на отрисовку.  
        /// </summary>
        protected ConcurrentQueue<IPR_Picture> _pictureBuffer = new ConcurrentQueue<IPR_Picture>();

        /// <summary>
        /// Состояние процесса получения картинок
        /// </summary>
        public bool IsRun
        {
            get { return _isRun != 0; }
            protected set
            {
                if (value) Interlocked.Exchange(ref _isRun, 1);
                else Interlocked.Exchange(ref _isRun, 0);
            }
        }

        /// <summary>
        /// Запуск потоков на получение онлайн видео
        /// </summary>
        public void Run()
        {
            // Joining any previous pair first keeps two producers from filling the same queue at
            // once.
            StopWait(); //если вдруг выполняется
            IsRun = true;
            t1 = new Thread(() => { MyTaskGetLivePicture(); });
            t1.Start();
            t2 = new Thread(() => { MyTaskDraw(); });
            t2.Start();
        }

        /// <summary>
        /// Останов потоков
        /// </summary>
        public void Stop()
        {
            IsRun = false;
            ClearBuffer();
            // Unlike StopWait, this sets Source directly, so Stop must be called on the thread
            // that owns the Image; the threads are not joined and may finish one more iteration.
            Picture.Source = null;
        }

        /// <summary>
        /// Останов потоков. Подождать пока они остановятся
        /// </summary>
        public void StopWait()
        {
            IsRun = false;
            if (t1 != null) t1.Join();
            if (t2 != null) t2.Join();
            ClearBuffer();
            HelperFunc.RunInDispatcher(() => { Picture.Source = null; }, DispatcherPriority.Input);
        }

        /// <summary>
        /// Очистка буффера
        /// </summary>
        protected void ClearBuffer()
        {
            IPR_Picture pic;
            // Drains until TryDequeue fails; pictures enqueued concurrently by a still running
            // producer can remain.
            while (_pictureBuffer.TryDequeue(out pic)) { }
        }

        /// <summary>
        /// Функция для работы MyTaskGetLivePicture
        /// </summary>
        protected void MyTaskGetLivePicture()
        {
            ThriftService serverService = null;
            // Each producer run opens its own session and returns at once if none can be created.
            if (_device.Server.ThriftServiceManager != null)
                serverService = _device.Server.ThriftServiceManager.CreateNewSession();
            if (serverService == null)
            {
                Log.Error("Не удалось получить serverService для " + Device.DisplayName + ". Выходим из цикла с GetLivePicture.");
                return;
            }

            Stopwatch sw = new Stopwatch();
            IPR_GetPictureParam param = new IPR_GetPictureParam();
            param.Camid = Device.ID;
            // Number starts at 0 and is then replaced by the server's nextframe value, so each
            // request continues from where the previous answer stopped.
            param.Number = 0;
            param.ScaleFactor = IPR_LivePictureScaleFactor.MEDIUM;

            while (IsRun)
            {
                sw.Restart();
                serverService.InitOpen();
                bool isGetPics = false;
                try
                {   //Отправка запроса и обработка ответов
                    IPR_GetPictureResult resPicture = serverService.GetLivePicture(param);
                    if (resPicture.__isset.nextframe) { param.Number = resPicture.Nextframe; }
                    if (resPicture.Pictures != null)
                    {
                        foreach (IPR_Picture pic in resPicture.Pictures)
                        {
                            _pictureBuffer.Enqueue(pic);
                            isGetPics = true;
                        }
                        // Keeps at most 60 pictures by dropping the oldest: with 75 queued,
                        // limitCount is 15 and 15 are dequeued.
                        int limitCount = _pictureBuffer.Count - 60; //не даем нарастать количеству изображений в очереди
                        if (limitCount > 0)
                            for (int i = limitCount; i > 0; i--)
                            {
                                IPR_Picture pic;
                                _pictureBuffer.TryDequeue(out pic);
                            }
                    }

                    // A successful call resets the count of consecutive IPR errors.
                    _ipr_error_count = 0;   //Сбрасываем счетчих ипр ошибок
                }
                catch (IPR_Exception ex)
                {
                    Log.Error(Device.DisplayName + ". Server: " + ex.Mymessage);
                    serverService.Reset();
                    // Only codes other than IE_OPERATIONINPROCESS are retried, after 10 ms and
                    // without the pacing below; the post-increment allows ten such retries in a
                    // row, and the eleventh, or any IE_OPERATIONINPROCESS error, falls through and
                    // stops the loop.
                    if (ex.ErrorCode != IPR_ErrorCode.IE_OPERATIONINPROCESS)
                    {//на операцию уже идет запрос. Нужно просто подождать завершения.
                        if (_ipr_error_count++ < 10)
                        {   //может следующие запросы и удачны
                            Thread.Sleep(10);
                            continue;
                        }
                    }
                    //Что-то пошло не так
                    IsRun = false;
                }
                catch (Exception ex)
                {
                    // Other exceptions only reset the session and log, so the loop keeps running.
                    serverService.Reset();
                    Log.Error(Device.DisplayName + ". " + ex.Message);
                }

                long ms = sw.ElapsedMilliseconds;
                // Paces empty polls to one per 200 ms: a call that took 45 ms and returned nothing
                // is followed by a 155 ms sleep, while a call that delivered pictures is repeated
                // at once.
                if (!isGetPics && ms < 200) //в случае с одной картинокой процедура GetLivePicture занимает 40-50мс
                {
                    Thread.Sleep(200 - (int)ms); //ждем, чтобы
                }
            }

            // Runs once the loop ends, whether by Stop, StopWait or the error limit.
            serverService.Close();
        }

        /// <summary>
        /// Функция для работы MyTaskDraw
        /// </summary>
        protected void MyTaskDraw()
        {
            while (IsRun)
            {
                // Declared inside the loop so each dispatched lambda captures its own picture
                // rather than a later one.
                IPR_Picture pic;
                if (!_pictureBuffer.TryDequeue(out pic))
                {
                    Thread.Sleep(10);
                }
                else
                {
                    HelperFunc.RunInDispatcher(() =>
                    {
                        _imageSource = HelperFunc.ByteToImage(pic.Data, 0, 0);
                        m_picture.Source = _imageSource;
                    }, DispatcherPriority.Input);
                    // The delay is 100000 / Fps milliseconds, truncated: Fps 2500 gives 40 ms, and
                    // a zero or negative Fps is replaced with 1500, giving 66 ms.
                    if (pic.Fps <= 0) pic.Fps = 1500;
                    Thread.Sleep((int)(100000.0 / pic.Fps));
                }
            }
        }
    }
}
