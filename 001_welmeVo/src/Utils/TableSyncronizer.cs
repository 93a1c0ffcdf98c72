/*
 * Moves rows of a local SQLite table of type T to the server on a timer, converting each row to a
 * model of type R. Each sync checks connectivity, the idle flag, the logged-in user, the study
 * period and the UserExist setting, then pauses the timer and runs AdditionalActions. It decides
 * from the row count whether to send. A batch is posted to an endpoint named after the rows'
 * table, and on acceptance the rows are deleted locally unless PreserveLocalData is set. After a
 * deletion the next sync starts at once, and the timer is restarted in the finally block while the
 * synchronizer runs.
 */
using welmeVo.ViewModel;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using welmeVo.Models.JsonModels.Requests;
using welmeVo.Models.JsonModels.Responses;
using MediaManager.Video;
using Plugin.AudioRecorder;
using Plugin.Connectivity;
using SQLite;
using Xamarin.Forms;
using welmeVo.Utils.LocalDatabase;

namespace welmeVo.Utils
{
    /// <summary>
    /// T must be a row type that also implements IEntity, since rows are cast to it for the table
    /// name, ID and conversion; R is the type each converted model is cast to.
    /// </summary>
    public class TableSyncronizer<T, R>
		where T : new()
	{
		MyTimer timer = new MyTimer();

        public int CountsOfItemsToSend
        {
            get;
            set;
        } = 10;
        public int MaxItemsForSending { get; set; } = 30;
        private bool isSyncing;

		LocalDatabase.Database database;
        public bool SendAsMuchAsYouGet { get; set; }

        public bool PreserveLocalData { get; set; }

		public TableSyncronizer(LocalDatabase.Database database,
            bool sendAsMuchThereIs = true, int intervalInSeconds = 180, bool preserveLocalData = false)
		{
			this.database = database;
			// The interval is set only here, because Start does not reapply it, so it comes only
			// from the constructor argument.
			timer.IntervalMilSecond = TimeSpan.FromSeconds(intervalInSeconds).TotalMilliseconds;
			timer.Tick -= Timer_Tick;
			timer.Tick += Timer_Tick;
            SendAsMuchAsYouGet = sendAsMuchThereIs;
            PreserveLocalData = preserveLocalData;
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
			// The timer is started by Sync's finally block, not here.
			IsRunning = true;

			Sync();
		}

		public System.Action AdditionalActions { get; set; }

        public async void Sync()
		{
			try
			{
				//To prevent watching for internet connection
				if (CrossConnectivity.Current.IsConnected && !isSyncing)
				{
					var vm = VMLocator.LoginVM;
					if (vm.CurrentUser == null)
						return;

                    if (!VMLocator.SurveyViewModel.LocalDataManager.StudySettings.IsStudyPeriud()) 
                        return;

                    if (!CrossSettings.Current.GetValueOrDefault("UserExist", false))
                        return;
						
                    if (timer.IsStarted)
						timer.Stop();

                    if (AdditionalActions != null)
                        AdditionalActions();
					
					try
                    {
                        var table = database.Connection.Table<T>();
                      
						var itemsCount = await table.CountAsync();
                        var readyToSend = false;
                        // In this mode CountsOfItemsToSend is overwritten with the batch size.
                        // With MaxItemsForSending 30, 45 rows sends 30, while 12 rows sends all
                        // 12. The overwritten value remains if SendAsMuchAsYouGet is later turned
                        // off.
                        if (SendAsMuchAsYouGet)
                        {
                            if (itemsCount > 0)
                            {
                                if (itemsCount > MaxItemsForSending)
                                {
                                    CountsOfItemsToSend = MaxItemsForSending;
                                }
                                else
                                {
                                    CountsOfItemsToSend = itemsCount;
                                }
                                readyToSend = true;
                            }
                        }
                        else
                        {
                            // Otherwise rows wait until at least CountsOfItemsToSend are stored,
                            // and then exactly that many are sent. With the default 10, 9 rows
                            // send nothing and 25 rows send 10.
                            if (itemsCount >= CountsOfItemsToSend)
                            {
                                readyToSend = true;
                            }
                        }

							
                        if (readyToSend)
                        {

                            
                            //Imitate not to call any other call to API
                            isSyncing = true;
                            var items = await table.Take(CountsOfItemsToSend).ToListAsync();

                            //Prepare data to send
                            var entityName = (items.First() as IEntity).TableName;
                            // Each row is converted with the current user's ID; a row that is not
                            // an IEntity, or a model that is not an R, throws and ends in the
                            // catch below with isSyncing cleared.
                            var listOfEntities = items
                                .Select(i => (i as IEntity).ConvertToModel(vm.CurrentUser.ID))
                                .Cast<R>()
								.ToList();
							
							var requestModel = new DesertationRequest<R>();
                            requestModel.UserLogin = VMLocator.LoginVM.CurrentUser.Login;
							requestModel.ListOfItems = listOfEntities;
                            //Sending request to save entities data
                            var resultObj = await vm.PostData<ResultResponse<DesertationResponse>>($"DataSynchronizations/Save{entityName}Data", requestModel,isSpinner: false, sendWithoutLogin: false);

                            // When the post fails nothing is removed, so the same rows are counted
                            // and taken again on a later sync.
                            if (resultObj.Success)
							{
                                // removing everything from local store
                                if (resultObj.Result.UserLoginExist)
                                {
                                    CrossSettings.Current.AddOrUpdateValue("UserExist", true);
                                    // With PreserveLocalData set the rows stay stored and are
                                    // counted again on every later sync.
                                    if (!PreserveLocalData)
                                        await RemoveItemsFromLocalStore(items);
                                }
                                else
                                {
                                    CrossSettings.Current.AddOrUpdateValue("UserExist", false);
                                }

                            }
                            else
                            {
                                Console.WriteLine($"SYNC METHOD Failed {entityName} {requestModel.GetType()}");
                            }

                            // Waits 10 seconds, then runs again right away when the batch was
                            // removed, so a backlog drains in successive batches without waiting
                            // for the timer; rows still stored wait for the timer.
                            await Task.Delay(10000);
                            // The flag stays set through the wait, so a Sync called during those
                            // 10 seconds returns at its idle check.
                            isSyncing = false;
                            if (resultObj.Success && resultObj.Result.UserLoginExist && !PreserveLocalData)
                                Sync();

                            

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


		async Task RemoveItemsFromLocalStore(List<T> items)
		{
			// Deletes the sent rows by ID with one parameterized statement: for three rows the
			// placeholders become ?,?,? and the IDs are passed as the arguments. The table name
			// comes from the first row and is written into the SQL text directly. The query result
			// is not used.
			var entityName = (items.First() as IEntity).TableName;
			var itemsIds = items.Select(i => (i as IEntity).ID).ToList();

			var localstore = database.Connection;

			var ids = string.Join(",", Enumerable.Repeat("?", itemsIds.Count));
			var sqlString = $"delete from {entityName} where ID in ({ids})";
			var task = await localstore.QueryAsync<T>(sqlString, itemsIds.Cast<object>().ToArray());
		}

	}
}
