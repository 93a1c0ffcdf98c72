/*
 * Uploads stored media on a repeating timer: Start marks the synchronizer as running and syncs at
 * once, each tick syncs again, and Stop ends the cycle. A sync runs only when the device is
 * online, no sync is in flight, a user is logged in and the stored UserExist setting is true. It
 * then hands the work to a MediaUploader built over the shared database. The timer is paused for
 * the length of an upload and restarted afterwards only while the synchronizer is still running.
 */
using welmeVo.ViewModel;
using MediaManager.Video;
using Newtonsoft.Json;
using Plugin.AudioRecorder;
using Plugin.Settings;
using SQLite;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using welmeVo.Models.JsonModels.Requests;
using welmeVo.Models.JsonModels.Responses;
using Plugin.Connectivity;
using Plugin.FileUploader;
using welmeVo.Utils.LocalDatabase;

namespace welmeVo.Utils
{
    public class AudioFileSyncronizer
    {
        public int IntervalInSeconds { get; set; } = 60;
        MyTimer timer = new MyTimer();
        private bool isSyncing;
        private readonly Database database;

        public AudioFileSyncronizer(Database database)
        {
            // Set again in Start, so an IntervalInSeconds set after construction takes effect.
            timer.IntervalMilSecond = TimeSpan.FromSeconds(IntervalInSeconds).TotalMilliseconds;
            // Removing the handler before adding it leaves exactly one subscription, so each tick
            // starts one Sync.
            timer.Tick -= Timer_Tick;
            timer.Tick += Timer_Tick;
            this.database = database;
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            Sync();
        }



        bool IsRunning;
        public void Stop()
        {
            // Cleared before the timer is stopped so that a sync still in progress does not
            // restart the timer in its finally block.
            IsRunning = false;
            if (timer.IsStarted)
            {
                timer.Stop();
            }

        }

        public void Start()
        {
            IsRunning = true;
            timer.IntervalMilSecond = TimeSpan.FromSeconds(IntervalInSeconds).TotalMilliseconds;

            // Sync's finally block starts the timer, so no explicit timer.Start is needed here.
            Sync();
        }

        public async void Sync()
        {
            try
            {
                //To prevent watching for internet connection
                if (CrossConnectivity.Current.IsConnected && !isSyncing)
                {

                    if (VMLocator.LoginVM.CurrentUser == null)
                        return;


                    if (!CrossSettings.Current.GetValueOrDefault("UserExist", false))
                        return;


                    if (timer.IsStarted)
                        timer.Stop();
                    try
                    {
                        isSyncing = true;
                        var mediaLoader = new MediaUploader(database);
                        await mediaLoader.UploadAllAsync();
                        isSyncing = false;
                    }
                    catch (Exception)
                    {
                        isSyncing = false;
                    }



                }
            }
            finally
            {
                //start timer back
                if (!timer.IsStarted && IsRunning)
                {
                    timer.Start();
                }
            }


        }
    }
}
