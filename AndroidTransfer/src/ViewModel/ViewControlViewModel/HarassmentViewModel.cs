/*
 * Builds the text of the trial-limit prompt as two WPF TextBlocks, LimitTitle and LimitDetail. The
 * constructors snapshot the trial state from the ProgramValidTools singleton (expired flag, free
 * days, free items), along with the product name and the program's transfer type. InitHarassment
 * re-reads that state and, only when a time limit applies at PrepareT timing, picks resource
 * strings by trial state and operationType. It passes them to CreateLimitTitle and
 * CreateLimitDetailInfo, and both reuse their TextBlock, filling it with colored, sized Runs.
 * InitHarassment always ends by setting ProgramCaches.TransferType to 1, after the constructor has
 * already copied that value into HarassmentSourceType.
 */
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.ViewModel.ViewControlViewModel
{
    /// <summary>
    /// The trial limit tip view model.
    /// </summary>
    public class HarassmentViewModel : ViewModelBase
    {
        public HarassmentControl harassControl;

        /// <summary>
        /// Default timing and operation. Both constructors overwrite these, and the one-argument
        /// constructor sets operationType to None.
        /// </summary>
        TimingEnum timingEnum = TimingEnum.PrepareT;
        CommandType operationType = CommandType.Clone;

        /// <summary>
        /// Product name from resources. It is formatted into the title and detail strings, and a
        /// few detail strings take it twice.
        /// </summary>
        string productName = "";

        public BitmapImage DefaultArtworkImage
        {
            get { return this._defaultArtworkImage; }
            set
            {
                this._defaultArtworkImage = value;
                this.OnPropertyChanged("DefaultArtworkImage");
            }
        }
        private BitmapImage _defaultArtworkImage;

        public int FreeDays
        {
            get { return this._freeDays; }
            set
            {
                this._freeDays = value;
                this.OnPropertyChanged("FreeDays");
            }
        }
        private int _freeDays;

        public int FreeItems
        {
            get { return this._freeItems; }
            set
            {
                this._freeItems = value;
                this.OnPropertyChanged("FreeItems");
            }
        }
        private int _freeItems;

        private string _buyButtonContent = "";
        public string BuyButtonContent
        {
            get
            {
                return _buyButtonContent;
            }
            set
            {
                _buyButtonContent = value;
                this.OnPropertyChanged("BuyButtonContent");
            }
        }

        /// <summary>
        /// Unlike FreeDays and FreeItems, this setter raises no change notification.
        /// </summary>
        public bool IsExpired
        {
            get { return _isExpired; }
            set { _isExpired = value; }
        }
        private bool _isExpired;

        /// <summary>
        /// Initializes a new instance of the <see cref="HarassmentViewModel"/> class.
        /// </summary>
        public HarassmentViewModel(TimingEnum timingEnum)
        {
            // The trial values are written to backing fields directly, so no change notifications
            // fire for them during construction. BuyButtonContent goes through its setter.
            ProgramValidTools programValidTool = ProgramValidTools.getInstance();
            productName = LanguageResManager.GetResourceValue("Product_Name_compny");

            this._isExpired = programValidTool.IsExpired;//Check the valid of user
            this._freeDays = programValidTool.FreeDays;//quota for user
            this._freeItems = programValidTool.FreeItems;

            this.timingEnum = timingEnum;
            // With CommandType.None, InitHarassment takes its default branches, and
            // CreateLimitDetailInfo is allowed to show the free-item number.
            this.operationType = CommandType.None;
            RadioNotification.getInstence().UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(RadioNotification_UpdateLanguageEvent);
            ProgramCaches program_caches = ProgramCaches.getInstence();


            BuyButtonContent = LanguageResManager.GetResourceValue("harassment_buyBtn");

            // Captures the transfer type at construction. InitHarassment later resets
            // ProgramCaches.TransferType to 1, so this keeps the value from before the prompt was
            // built.
            this.HarassmentSourceType = (int)program_caches.TransferType;
        }

        /// <summary>
        /// A language change only refreshes CurrLang. The title and detail are not rebuilt, and the
        /// CurrLang setter raises no notification.
        /// </summary>
        void RadioNotification_UpdateLanguageEvent()
        {
            this.CurrLang = LanguageResManager.GetCultureDomainName();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HarassmentViewModel"/> class.
        /// </summary>
        public HarassmentViewModel(TimingEnum timingEnum, CommandType commandType)
        {
            // Same setup as the one-argument constructor, except that the caller chooses the
            // operation type.
            ProgramValidTools programValidTool = ProgramValidTools.getInstance();
            productName = LanguageResManager.GetResourceValue("Product_Name_compny");

            this._isExpired = programValidTool.IsExpired;//Check the valid of user
            this._freeDays = programValidTool.FreeDays;//quota for user
            this._freeItems = programValidTool.FreeItems;

            this.timingEnum = timingEnum;
            this.operationType = commandType;
            RadioNotification.getInstence().UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(RadioNotification_UpdateLanguageEvent);

            ProgramCaches program_caches = ProgramCaches.getInstence();

            BuyButtonContent = LanguageResManager.GetResourceValue("harassment_buyBtn");
            this.HarassmentSourceType = (int)program_caches.TransferType;
        }

        /// <summary>
        /// Set before either constructor body runs, from the culture domain name at that moment.
        /// </summary>
        private string _currLang = LanguageResManager.GetCultureDomainName();

        public string CurrLang
        {
            get { return _currLang; }
            set { _currLang = value; }
        }

        public TextBlock LimitTitle
        {
            get
            {
                return _limitTitle;
            }
            set
            {
                this._limitTitle = value;
                this.OnPropertyChanged("LimitTitle");
            }
        }
        private TextBlock _limitTitle;

        public TextBlock LimitDetail
        {
            get
            {
                return _limitDetail;
            }
            set
            {
                this._limitDetail = value;
                this.OnPropertyChanged("LimitDetail");
            }
        }
        private TextBlock _limitDetail;

        /// <summary>
        /// Refreshes the trial values and rebuilds the title and detail only when the tool reports
        /// a time limit and the timing is PrepareT. Otherwise the existing TextBlocks are left as
        /// they were.
        /// </summary>
        public void InitHarassment()
        {
            ProgramValidTools programValidTool = ProgramValidTools.getInstance();
            //refresh information
            this._isExpired = programValidTool.IsExpired;//Check the valid of user
            this._freeDays = programValidTool.FreeDays;//quota for user
            this._freeItems = programValidTool.FreeItems;
            // No days left forces the local item count to zero. Example: not expired with FreeDays
            // 0 and FreeItems 3. The first branch fails on the zeroed _freeItems, the second tests
            // the tool's own FreeItems (3) and also fails, so the last branch shows the expired
            // text.
            if (_freeDays == 0)//If freeDays == 0,it is timeup.Set the freeItems = The freeNumber should be 0.
            {
                _freeItems = 0;
            }
            if (programValidTool.IsTimeLimit && timingEnum == TimingEnum.PrepareT)
            {
                //Limit free

                if (!this._isExpired && this._freeItems > 0)
                {
                    // Still in trial with items left. Clone, Merge and IOSToAndroid show the
                    // remaining days in the title and an operation-specific detail without a
                    // number. Any other operation uses the id_5 keys and puts the free-item count
                    // in the detail.
                    if (operationType == CommandType.Clone)
                    {

                        #region Clone user operation

                        string titleHeader = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitTitle_id_1"), productName); //"第一次免费试用"
                        string titleTail = "";
                        // The title tail key depends on whether more than one day remains. The day
                        // count itself goes in the highlighted middle run.
                        if (programValidTool.FreeDays > 1)   //天
                        {
                            titleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTitles_id_1_1");
                        }
                        else
                        {
                            titleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTitle_id_1_1");
                        }
                        CreateLimitTitle(titleHeader, programValidTool.FreeDays.ToString(), titleTail);

                        // The product name is formatted into the detail tail. Passing null as the
                        // number keeps any count out of the detail.
                        string detailTail = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitCloneDetail_id_1_1"), productName);
                        string detailHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitCloneDetail_id_1");
                        CreateLimitDetailInfo(detailHeader, null, detailTail);


                        #endregion
                    }
                    else if (operationType == CommandType.Merge)
                    {
                        #region Merge user operation

                        string titleHeader = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitTitle_id_1"), productName); //"第一次免费试用"
                        string titleTail = "";
                        if (programValidTool.FreeDays > 1)   //天
                        {
                            titleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTitles_id_1_1");
                        }
                        else
                        {
                            titleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTitle_id_1_1");
                        }
                        CreateLimitTitle(titleHeader, programValidTool.FreeDays.ToString(), titleTail);
                        string detailHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitMergeDetail_id_1");
                        string detailTail = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitMergeDetail_id_1_1"), productName);
                        CreateLimitDetailInfo(detailHeader, null, detailTail);

                        #endregion
                    }
                    else if (operationType == CommandType.IOSToAndroid)
                    {
                        #region iOS to Android user operation

                        string titleHeader = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitTitle_id_1"), productName); //"第一次免费试用"
                        string titleTail = "";
                        if (programValidTool.FreeDays > 1)   //天
                        {
                            titleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTitles_id_1_1");
                        }
                        else
                        {
                            titleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTitle_id_1_1");
                        }
                        CreateLimitTitle(titleHeader, programValidTool.FreeDays.ToString(), titleTail);
                        string detailHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitToAndroidDetail_id_1");
                        string detailTail = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitToAndroidDetail_id_1_1"), productName);
                        CreateLimitDetailInfo(detailHeader, null, detailTail);

                        #endregion
                    }
                    else
                    {
                        #region RegisterWindow user operation

                        // Default case, reached with CommandType.None from the one-argument
                        // constructor or with any operation not handled above. The detail tail
                        // format receives the product name for both of its arguments.
                        string titleHeader = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_5"), productName); //"第一次免费试用"
                        string titleTail = "";
                        if (programValidTool.FreeDays > 1)   //天
                        {
                            titleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTiltes_id_5_1");
                        }
                        else
                        {
                            titleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_5_1");
                        }
                        CreateLimitTitle(titleHeader,programValidTool.FreeDays.ToString(), titleTail);
                        string detailHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_5");
                        string detailTail = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_5_1"), productName, productName);
                        // The FreeItems value appears only when operationType is None, because
                        // CreateLimitDetailInfo checks that before adding the number.
                        CreateLimitDetailInfo(detailHeader,programValidTool.FreeItems.ToString(), detailTail);
                        #endregion
                    }
                }

                //Limit expired
                else if (!this._isExpired && programValidTool.FreeItems <= 0)
                {
                    //Clone user operation
                    if (operationType == CommandType.Clone)
                    {
                        #region Clone user operation

                        // Not expired but no free items left. The title still counts days while
                        // FreeDays is above zero and switches to the expired title at zero. The
                        // detail is the same as in the first branch.
                        if (programValidTool.FreeDays > 0)
                        {
                            string titleHeader = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitTitle_id_1"), productName); //"第一次免费试用"
                            string titleTail = "";
                            if (programValidTool.FreeDays > 1)   //天
                            {
                                titleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTitles_id_1_1");
                            }
                            else
                            {
                                titleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTitle_id_1_1");
                            }
                            CreateLimitTitle(titleHeader, programValidTool.FreeDays.ToString(), titleTail);
                        }
                        else
                        {
                            string titleHeader = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_2"), productName); //"试用期已过" 
                            CreateLimitTitle(titleHeader, null, null);
                        }


                        string detailTail = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitCloneDetail_id_1_1"), productName);
                        string detailHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitCloneDetail_id_1");
                        CreateLimitDetailInfo(detailHeader, null, detailTail);
                        #endregion
                    }
                    else if (operationType == CommandType.Merge)
                    {
                        #region Merge user operation

                        // Same title choice as Clone: a day count while days remain, otherwise the
                        // expired title. The detail uses the Merge keys.
                        if (programValidTool.FreeDays > 0)
                        {
                            string titleHeader = "";
                            string titleTail = "";
                            titleHeader = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitTitle_id_1"), productName); //"第一次免费试用"
                            if (programValidTool.FreeDays > 1)   //天
                            {
                                titleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTitles_id_1_1");
                            }
                            else
                            {
                                titleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTitle_id_1_1");
                            }

                            CreateLimitTitle(titleHeader, programValidTool.FreeDays.ToString(), titleTail);
                        }
                        else
                        {
                            string titleHeader = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_2"), productName); //"试用期已过" 
                            CreateLimitTitle(titleHeader, null, null);
                        }


                        string detailHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitMergeDetail_id_1");
                        string detailTail = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitMergeDetail_id_1_1"), productName);
                        CreateLimitDetailInfo(detailHeader, null, detailTail);
                        #endregion
                    }
                    else
                    {
                        #region RegisterWindow user operation
                        // Other operations get a fixed id_6 title with no number and a detail
                        // formatted with the product name twice, with no tail.
                        string titleHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_6");
                        CreateLimitTitle(titleHeader, null, null);
                        string detailHeader = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_6"), productName, productName);
                        CreateLimitDetailInfo(detailHeader, null, null);
                        #endregion
                    }
                }

                else
                {
                    #region Expired(no)

                    // Reached when expired, or when neither item test matched, as in the FreeDays
                    // 0 example above.
                    string titleHeader = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_2"), productName); //"试用期已过" 
                    CreateLimitTitle(titleHeader, null, null);


                    string detailHeader = string.Format(LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_2"), productName, productName);
                    CreateLimitDetailInfo(detailHeader, null, null);

                    #endregion
                }
            }

            // Runs on every call, including when the time-limit test failed and no text was built.
            ProgramCaches.getInstence().TransferType = 1;
        }

        /// <summary>
        /// Reuses the existing TextBlock and sets Text to empty, which clears its previous inlines.
        /// It then adds the header, the optional number and the optional tail. The width is 900 for
        /// en-US or an empty culture and 800 for any other culture.
        /// </summary>
        public void CreateLimitTitle(string titleHeader, string limitNumber, string titleTail)
        {
            if (this.LimitTitle == null)
            {
                this.LimitTitle = new TextBlock();
            }

            string currLang = LanguageResManager.Culture;

           
            if (!string.IsNullOrEmpty(currLang))
            {
                if (currLang == "en-US")
                {                   
                    LimitTitle.Width = 900;
                }
                else
                {
                    LimitTitle.Width = 800;
                }
            }
            else
            {
                LimitTitle.Width = 900;
            }


            LimitTitle.TextAlignment = TextAlignment.Center;
            LimitTitle.FontWeight = FontWeights.Thin;
            LimitTitle.FontSize = 26;
            LimitTitle.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");

            LimitTitle.Text = string.Empty;
            Run runtitleHeader = new Run(titleHeader);

            // Spaces pad the number on both sides so it stands apart from the header and tail. It
            // gets its own color and is added only when non-empty. Example: header, "3", tail
            // gives the runs header, " 3 ", tail.
            Run runlimitNumber = new Run(" " + limitNumber + " ");
            runlimitNumber.Foreground = LanguageResManager.GetBrushValue("HarassmentLitmitFontColor");

            Run runtitleTail = new Run(titleTail);

            LimitTitle.Inlines.Add(runtitleHeader);

            if (!string.IsNullOrEmpty(limitNumber))
            {
                LimitTitle.Inlines.Add(runlimitNumber);
            }

            if (!string.IsNullOrEmpty(titleTail))
            {
                LimitTitle.Inlines.Add(runtitleTail);
            }

            LimitTitle.TextWrapping = TextWrapping.Wrap;
        }

        /// <summary>
        /// Uses the same reuse pattern as CreateLimitTitle, with a 700 max width. Run order: the
        /// header at 12pt if not null, then the number at 14pt only for CommandType.None with a
        /// non-empty number, then a one-space 14pt run always, then the tail at 12pt if non-empty.
        /// Example: None with "5" gives header, " 5", " ", tail.
        /// </summary>
        public void CreateLimitDetailInfo(string detailHeader, string limitNumber, string detailTail)
        {
            if (this.LimitDetail == null)
            {
                this.LimitDetail = new TextBlock();
            }
            this.LimitDetail.Text = string.Empty;
            LimitDetail.TextAlignment = TextAlignment.Center;
            LimitDetail.MaxWidth = 700;
            LimitDetail.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");

            Run runDetailHeader = null;
            if (detailHeader != null)
            {
                runDetailHeader = new Run(detailHeader);
                runDetailHeader.FontSize = 12.0;
            }

            if (runDetailHeader != null) LimitDetail.Inlines.Add(runDetailHeader);


            Run runLimitNumber = new Run();
            runLimitNumber.Text = " " + limitNumber;
            runLimitNumber.FontSize = 14;
            runLimitNumber.Foreground = LanguageResManager.GetBrushValue("HarassmentFreeItemFontColor");


            Run runDetailTail = new Run(detailTail);
            runDetailTail.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
            runDetailTail.FontSize = 12;

            if (this.operationType == CommandType.None && !string.IsNullOrEmpty(limitNumber))
            {
                LimitDetail.Inlines.Add(runLimitNumber);
            }

            // The spacer is added even when both number and tail are absent, so the detail always
            // ends with at least this run.
            Run run = new Run();
            run.Text = " ";
            run.FontSize = 14;
            LimitDetail.Inlines.Add(run);

            if (!string.IsNullOrEmpty(detailTail))
            {
                LimitDetail.Inlines.Add(runDetailTail);
            }

            LimitDetail.TextWrapping = TextWrapping.Wrap;
            LimitDetail.LineHeight = 23;
        }

        /// <summary>
        /// Integer copy of ProgramCaches.TransferType taken in the constructor. Its setter raises
        /// no notification.
        /// </summary>
        private int _harassmentSourceType;
        public int HarassmentSourceType
        {
            get { return _harassmentSourceType; }
            set { _harassmentSourceType = value; }
        }
    }
}
