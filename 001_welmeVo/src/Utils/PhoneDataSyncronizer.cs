/*
 * Posts items of type T to the server on a repeating timer, using an endpoint named after the id
 * given at construction. The caller supplies the items through GetDataAsync or GetData, and
 * OnSuccefullDataHandling is called after each accepted batch. A sync proceeds only while online,
 * idle, logged in, inside the study period and with UserExist set. The timer is paused meanwhile
 * and restarted in the finally block while the synchronizer runs. Items go out in batches of at
 * most MaxItemsToSend, with a five-second pause before each later batch.
 */
using welmeVo.ViewModel;
using MediaManager.Video;
using Newtonsoft.Json;
using Plugin.AudioRecorder;
using Plugin.Settings;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using welmeVo.Models.JsonModels.Requests;
using welmeVo.Models.JsonModels.Responses;
using Plugin.Connectivity;

namespace welmeVo.Utils
{
    public class PhoneDataSyncronizer<T>
    {
        private readonly string _id;
        public int IntervalInSeconds { get; set; } = 120;
        public int MaxItemsToSend { get; set; } = 40;
        MyTimer timer = new MyTimer();
        private bool isSyncing;
        public PhoneDataSyncronizer(string id)
        {
            this._id = id;
            // Set again in Start, so an IntervalInSeconds set after construction takes effect.
            timer.IntervalMilSecond = TimeSpan.FromSeconds(IntervalInSeconds).TotalMilliseconds;
            timer.Tick -= Timer_Tick;
            timer.Tick += Timer_Tick;
           
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            Sync();
        }



        bool IsRunning;
        public void Stop()
        {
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

                    if (!VMLocator.SurveyViewModel.LocalDataManager.StudySettings.IsStudyPeriud())
                        return;

                    if (!CrossSettings.Current.GetValueOrDefault("UserExist", false))
                        return;


                    if (timer.IsStarted)
                        timer.Stop();
                    try
                    {
                        List<T> table;
                        // The async source wins when both are set; if neither is set, or the
                        // source returns null, the exception is swallowed by the catch below and
                        // nothing is sent.
                        if (GetDataAsync != null)
                        {
                            table = await GetDataAsync(_id);
                        }
                        else
                        {
                            table = GetData(_id);
                        }
                            

                        // An empty list skips sending, so isSyncing stays false and the next tick
                        // asks the source again.
                        if (table.Any())
                        {

                            isSyncing = true;

                            await SendItems(table);

                            // Every batch is awaited, so the flag clears once all were sent.
                            isSyncing = false;
                        }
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

        /// <summary>
        /// Splits items into the batch to post now and the remainder, posts the batch, and recurses
        /// on the remainder after each accepted batch. For example, with 95 items and
        /// MaxItemsToSend 40 it posts 40, then 40, then 15, pausing five seconds between posts. A
        /// failed post or a missing user login ends the chain and leaves the rest unsent in this
        /// round.
        /// </summary>
        private async Task SendItems(List<T> items)
        {
            var preparedItems = items.ToList();
            if (items.Count > MaxItemsToSend)
            {
                preparedItems = items.Take(MaxItemsToSend).ToList();
                // Except compares by Equals and returns distinct elements, so any remaining item
                // equal to one already in the batch is dropped as well.
                items = items.Except(preparedItems).ToList();

            }
            else
            {
                // Empties the list passed in; the whole list is already in preparedItems, and Sync
                // does not read it after this call.
                items.Clear();
            }

            var vm = VMLocator.LoginVM;

            //Prepare data to send
           
            var requestModel = new DesertationRequest<T>();
            requestModel.UserLogin = VMLocator.LoginVM.CurrentUser.Login;
            requestModel.ListOfItems = preparedItems;
            //Sending request to save entities data
            var resultObj = await vm.PostData<ResultResponse<DesertationResponse>>($"DataSynchronizations/Save{_id}Data", requestModel,isSpinner: false, sendWithoutLogin: false);
            if (resultObj.Success)
            {
                if (resultObj.Result.UserLoginExist)
                {
                    CrossSettings.Current.AddOrUpdateValue("UserExist", true);
                    // The handler receives only the id, once per accepted batch, and not the items
                    // in that batch.
                    OnSuccefullDataHandling(_id);
                    if (items.Any())
                    {
                        await Task.Delay(5000);
                        await SendItems(items);
                    }
                }
                else
                {
                    CrossSettings.Current.AddOrUpdateValue("UserExist", false);
                }

            }
        }

      
        public Func<string, Task<List<T>>> GetDataAsync { get; set; }
        public Func<string, List<T>> GetData { get; set; }
        public Action<string> OnSuccefullDataHandling { get; set; }
    }
}
