// Stands in for QuickMenuLib.Model of the absent QuickMenuLib: the bindable rows of the voicemail
// page. One VoiceMailItemModel wraps a voicemail record read from a backup (SqliteDAO's
// VoiceMailModel); the page groups them by call-back number into VoiceMailConversationModels.
using SqliteDAO.Model;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuickMenuLib.Model
{
    public abstract class NotifyModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, string name)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class VoiceMailItemModel : NotifyModel
    {
        private readonly VoiceMailModel voiceMail;

        public VoiceMailItemModel(VoiceMailModel voiceMail)
        {
            this.voiceMail = voiceMail;
            callbackNum = voiceMail.CallbackNum;
        }

        public string RemoteUid { get { return voiceMail.RemoteUid; } }
        /// <summary>The voicemail's audio file in the backup.</summary>
        public string FilePath { get { return voiceMail.BackupPath; } }
        public long Size { get { return voiceMail.FileSize; } }

        private string callbackNum;
        public string CallbackNum { get { return callbackNum; } set { Set(ref callbackNum, value, "CallbackNum"); } }

        private bool isChecked;
        public bool IsChecked { get { return isChecked; } set { Set(ref isChecked, value, "IsChecked"); } }

        private ControlTemplate checkBoxTemplete;
        public ControlTemplate CheckBoxTemplete { get { return checkBoxTemplete; } set { Set(ref checkBoxTemplete, value, "CheckBoxTemplete"); } }
    }

    public class VoiceMailConversationModel : NotifyModel
    {
        public ObservableCollection<VoiceMailItemModel> VoiceMailList { get; } = new ObservableCollection<VoiceMailItemModel>();

        private string titleName;
        public string TitleName { get { return titleName; } set { Set(ref titleName, value, "TitleName"); } }

        private ImageSource headImage;
        public ImageSource HeadImage { get { return headImage; } set { Set(ref headImage, value, "HeadImage"); } }

        private int itemsCount;
        public int ItemsCount { get { return itemsCount; } set { Set(ref itemsCount, value, "ItemsCount"); } }

        private bool isSelected;
        public bool IsSelected { get { return isSelected; } set { Set(ref isSelected, value, "IsSelected"); } }

        private bool isSearchSelected;
        public bool IsSearchSelected { get { return isSearchSelected; } set { Set(ref isSearchSelected, value, "IsSearchSelected"); } }

        /// <summary>True while the head picture is the default one (no contact photo).</summary>
        public bool isDefaultImage { get; set; } = true;
        /// <summary>True once the number was matched to a contact.</summary>
        public bool isFind { get; set; }
    }
}
