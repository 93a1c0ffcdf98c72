using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Plugin.Settings;
using welmeVo.Models.JsonModels.Responses;

namespace welmeVo.ViewModel
{
    /// <summary>
    /// Announcements of the study with the ids of those not read yet, kept in settings
    /// "UnreadAnnouncementIds".
    /// </summary>
    public class AnnouncementViewModel : BaseViewModel
    {
        const string UnreadIdsKey = "UnreadAnnouncementIds";
        List<int> _unreadIds;
        AnnouncementModel _selectedItem;

        public List<AnnouncementModel> Announcements => VMLocator.SurveyViewModel.LocalDataManager.Announcements.ToList();

        public AnnouncementModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                    return;
                _selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        List<int> UnreadAnnouncementIds
        {
            get
            {
                if (_unreadIds == null)
                {
                    var ids = CrossSettings.Current.GetValueOrDefault(UnreadIdsKey, "");
                    _unreadIds = string.IsNullOrEmpty(ids) ? new List<int>() : JsonConvert.DeserializeObject<List<int>>(ids);
                }
                return _unreadIds;
            }
        }

        public int NewAnonncementsCount => UnreadAnnouncementIds.Count;

        public void AddNewUnreadAnnouncementId(int id)
        {
            if (!UnreadAnnouncementIds.Contains(id))
            {
                UnreadAnnouncementIds.Add(id);
                SaveUnreadIds();
            }
        }

        public void RemoveUnreadAnnouncementId(int id)
        {
            if (UnreadAnnouncementIds.Remove(id))
                SaveUnreadIds();
        }

        /// <summary>
        /// Keeps only the unread ids of announcements still stored, and tells the lists and the
        /// counter.
        /// </summary>
        public void MarkUnreadAnnoncement()
        {
            var stored = VMLocator.SurveyViewModel.LocalDataManager.Announcements.Select(a => a.ID).ToList();
            if (UnreadAnnouncementIds.RemoveAll(id => !stored.Contains(id)) > 0)
                SaveUnreadIds();
            RaisePropertyChanged(nameof(Announcements));
            RaisePropertyChanged(nameof(NewAnonncementsCount));
        }

        void SaveUnreadIds()
        {
            CrossSettings.Current.AddOrUpdateValue(UnreadIdsKey, JsonConvert.SerializeObject(UnreadAnnouncementIds));
            RaisePropertyChanged(nameof(NewAnonncementsCount));
        }
    }
}
