/*
 * Builds and holds one shared, bindable list of needle parameter presets, and keeps which preset
 * is selected. The list is filled lazily on first read: fixed presets created in code come first,
 * then presets parsed from a JSON file. After filling the list, the code invokes a callback that
 * can be set beforehand. The selection is stored as a list index in the preferences store, so it
 * depends on the list keeping the same order between runs. Saving writes back only the editable
 * presets to the same JSON file, using the same key names that the loader reads.
 */
using AsyncCommandWpfApp.CustomNeedleSelectComboboxResource;
using Newtonsoft.Json.Linq;
using IxlaRio;
using FenvoDex.USTools;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using USMeasures;
using USModels;

namespace FenvoDex.Factories
{
    /// <summary>
    /// Singleton view model. GetInstance is its only way in, since the constructor is private.
    /// Property changes are raised through INotifyPropertyChanged so WPF bindings can follow the
    /// preset list and the selected preset.
    /// </summary>
    public class NeedleParamsSetDataItemFactory : INotifyPropertyChanged
    {
        /// <summary>
        /// 当载入参数列表时候的回调函数，因为需要解决数据绑定的问题，所以才这样做。——使用延迟载入。
        /// 这样做反而非常有助于这个数据绑定功能——至少是先触发着绑定，再来进行赋值，只有当赋值发生改变时候才会发生新绑定。
        /// </summary>
        public Action AddNeedleParamsAction { get => aff; set { if (Equals(aff, value)) return; aff = value; OnPropertyChanged(nameof(NeedleParamsDataForSetList)); OnPropertyChanged(nameof(SelectedNeedleParamsPreset)); OnPropertyChanged(nameof(AddNeedleParamsAction)); } }

        /// <summary>
        /// Backing field for AddNeedleParamsAction. The setter ignores an equal delegate. Otherwise
        /// it raises change notifications for the list, the selected preset and the action itself,
        /// so bindings read them again after the callback is replaced.
        /// </summary>
        private Action aff;

        /// <summary>
        /// The single shared instance. It is created on demand by GetInstance and is never replaced
        /// after that.
        /// </summary>
        private static NeedleParamsSetDataItemFactory Instance;

        #region 基本类型设计

        /// <summary>
        /// 更新此属性
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="properValue"></param>
        /// <param name="newValue"></param>
        /// <param name="properName"></param>
        protected void UpdateProper<T>(ref T properValue, T newValue,
            [System.Runtime.CompilerServices.CallerMemberName] string properName = "")
        {
            // object.Equals compares values and handles nulls, so assigning an equal value raises
            // no event.
            if (object.Equals(properValue, newValue)) return;

            properValue = newValue;

            // The name passed in defaults to the calling property's name through CallerMemberName.
            OnPropertyChanged(properName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot turn the call into a null dereference.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            propertyChanged?.Invoke((object)this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Fetched from USPreferences.GetInstance on every access rather than cached in a field.
        /// </summary>
        public USPreferences Preferences => USPreferences.GetInstance();

        /// <summary>
        /// Returns its own name, so the preference key used for the saved selection is the text
        /// "SelectedNeedlePresetIndex".
        /// </summary>
        private string SelectedNeedlePresetIndex { get => nameof(SelectedNeedlePresetIndex); }

        /// <summary>
        /// Private so that instances can only come from GetInstance.
        /// </summary>
        private NeedleParamsSetDataItemFactory()
        {
        }

        /// <summary>
        /// Passes every argument through by name to the NeedleParamsSetDataItem constructor.
        /// maxError and st default to -1 when a caller leaves them out, as most built-in presets
        /// do.
        /// </summary>
        private NeedleParamsSetDataItem GenerateNeedleParamsSetDataItem(string unit, string display, double lse, double needlelength, double se, double sl, double lm, double lm2, double hd, double dh, double sd, double needlelengthen, bool allowEdit, string needleref, string gvalue, string lengthvalue, string model, double maxError = -1, double st = -1)
        {
            return new NeedleParamsSetDataItem
            (
                unit: unit,
                display: display,
                lse: lse,
                needlelength: needlelength,
                se: se,
                sl: sl,
                lm: lm,
                lm2: lm2,
                hd: hd,
                dh: dh,
                sd: sd,
                maxError: maxError,
                st: st,
                needlelengthen: needlelengthen,
                _allowEdit: allowEdit,
                needleref: needleref,
                gvalue: gvalue,
                lengthvalue: lengthvalue,
                model: model);
        }

        #region 针参数设置部分
        /// <summary>
        /// Fills the preset list. It runs once, from the list getter, the first time the backing
        /// field is null. Built-in presets are added first, then presets from the JSON file, then
        /// the callback is invoked. File presets therefore always sit after the built-ins in the
        /// list.
        /// </summary>
        private void InitNeedleParamsDataForSetList()
        {
            // The field has to be set before the first Add. Each Add goes through the
            // NeedleParamsDataForSetList getter, which would call this method again while the
            // field is still null and recurse without end.
            _needleParamsDataForSetList = new ObservableCollection<NeedleParamsSetDataItem>();

            // Every built-in block below overwrites these values before its Add. Only unit,
            // allowEdit (false) and lm2 (0, for the first eight presets) actually reach the items
            // from here.
            string unit = "mm";
            string display = "";
            double lse = 1;
            double needlelength = 0;
            double se = 0;
            double sl = 0;
            double lm = 0;
            double lm2 = 0;
            double hd = 0;
            double dh = 0;
            double sd = 0;
            double needlelengthen = 0;
            bool allowEdit = false;
            string needleref = "98-32";
            string gvalue = "7G";
            string lengthvalue = "30";
            string model = "Needle";

            #region 内置的设置
            {
                // Each block reassigns the shared locals and then adds one item. A field that a
                // block leaves out keeps the previous block's value, so a new block must set every
                // field it needs.
                lse = -1;
                needlelength = 30;
                needlelengthen = 1;
                se = 0;
                sl = 0.05;
                lm = 41;
                hd = 25;
                dh = 5;
                sd = 0;
                // The label is the length with no decimals plus the unit, for example 30 and "mm"
                // give "30mm".
                display = needlelength.ToString("0") + unit;
                needleref = "";
                gvalue = "";
                lengthvalue = "__mm";
                model = "其它短针";

                // Only this preset passes maxError (5000000). It and the next two pass their own
                // st. The remaining built-ins get -1 for both.
                NeedleParamsDataForSetList.Add(GenerateNeedleParamsSetDataItem(unit, display, lse, needlelength, se, sl, lm, lm2, hd, dh, sd, needlelengthen, allowEdit, needleref, gvalue, lengthvalue, model, maxError: 5000000d, st: 0.9d));

                lse = -1;
                needlelength = 28;
                needlelengthen = 2;
                se = 0;
                sl = 10;
                lm = 41;
                hd = 25;
                dh = 5;
                sd = 0;
                display = needlelength.ToString("0") + unit;
                needleref = "76-32";
                gvalue = "";
                lengthvalue = "25mm";
                model = "Injection";

                NeedleParamsDataForSetList.Add(GenerateNeedleParamsSetDataItem(unit, display, lse, needlelength, se, sl, lm, lm2, hd, dh, sd, needlelengthen, allowEdit, needleref, gvalue, lengthvalue, model, st: 0.9d));

                lse = 1;
                needlelength = 35;
                needlelengthen = 0;
                se = 12345;
                sl = 5;
                lm = 16;
                hd = 40;
                dh = 5;
                sd = 0.5;
                display = needlelength.ToString("0") + unit;
                needleref = "89-32";
                gvalue = "30G";
                lengthvalue = "25mm";
                model = "细短针(多极)";


                NeedleParamsDataForSetList.Add(GenerateNeedleParamsSetDataItem(unit, display, lse, needlelength, se, sl, lm, lm2, hd, dh, sd, needlelengthen, allowEdit, needleref, gvalue, lengthvalue, model, st: 1.05d));




                lse = -1;
                needlelength = 36;
                needlelengthen = 4;
                se = 2;
                sl = 10;
                lm = 41;
                hd = 25;
                dh = 5;
                sd = 0;
                display = needlelength.ToString("0") + unit;
                needleref = "76-32";
                gvalue = "7G";
                lengthvalue = "30mm";
                model = "Injection";
                NeedleParamsDataForSetList.Add(GenerateNeedleParamsSetDataItem(unit, display, lse, needlelength, se, sl, lm, lm2, hd, dh, sd, needlelengthen, allowEdit, needleref, gvalue, lengthvalue, model));

                lse = -1;
                needlelength = 43;
                needlelengthen = 2;
                se = 2;
                sl = 10;
                lm = 43;
                hd = 40;
                dh = 5;
                sd = 2;
                display = needlelength.ToString("0") + unit;
                needleref = "85-32";
                gvalue = "10G";
                lengthvalue = "40mm";
                model = "Needle Knife40";

                NeedleParamsDataForSetList.Add(GenerateNeedleParamsSetDataItem(unit, display, lse, needlelength, se, sl, lm, lm2, hd, dh, sd, needlelengthen, allowEdit, needleref, gvalue, lengthvalue, model));

                lse = -1;
                needlelength = 28;
                needlelengthen = 2;
                se = 2;
                sl = 10;
                lm = 43;
                hd = 25;
                dh = 5;
                sd = 2;
                display = needlelength.ToString("0") + unit;
                needleref = "23-32";
                gvalue = "10G";
                lengthvalue = "25mm";
                model = "Needle Knife25";

                NeedleParamsDataForSetList.Add(GenerateNeedleParamsSetDataItem(unit, display, lse, needlelength, se, sl, lm, lm2, hd, dh, sd, needlelengthen, allowEdit, needleref, gvalue, lengthvalue, model));

                lse = 1;
                needlelength = 50;
                needlelengthen = 0;
                se = 2;
                sl = 10;
                lm = 22;
                hd = 26;
                dh = 6;
                sd = 2;
                display = needlelength.ToString("0") + unit;
                needleref = "73-32";
                gvalue = "10G";
                lengthvalue = "50mm";
                model = "Needle Knife50";

                NeedleParamsDataForSetList.Add(GenerateNeedleParamsSetDataItem(unit, display, lse, needlelength, se, sl, lm, lm2, hd, dh, sd, needlelengthen, allowEdit, needleref, gvalue, lengthvalue, model));

                lse = 1;
                needlelength = 101;
                needlelengthen = 2;
                se = 2;
                sl = 40;
                lm = 40;
                hd = 40;
                dh = 6;
                sd = 0;
                display = needlelength.ToString("0") + unit;
                needleref = "89-32";
                gvalue = "7G";
                lengthvalue = "90mm";
                model = "Anaesthesia";

                NeedleParamsDataForSetList.Add(GenerateNeedleParamsSetDataItem(unit, display, lse, needlelength, se, sl, lm, lm2, hd, dh, sd, needlelengthen, allowEdit, needleref, gvalue, lengthvalue, model));

                // lm2 is first given a nonzero value here. The earlier presets carry 0, and the
                // next block sets its own lm2.
                lse = 3;
                needlelength = 55;
                needlelengthen = 0;
                se = 2;
                sl = 30;
                lm = 19;
                lm2 = 9;
                hd = 35;
                dh = 6;
                sd = 2;
                display = needlelength.ToString("0") + unit;
                needleref = "SP120-24-19-W";
                gvalue = "24G";
                lengthvalue = "19mm";
                model = "SP120-24-19-W";

                NeedleParamsDataForSetList.Add(GenerateNeedleParamsSetDataItem(unit, display, lse, needlelength, se, sl, lm, lm2, hd, dh, sd, needlelengthen, allowEdit, needleref, gvalue, lengthvalue, model));

                lse = 3;
                needlelength = 58.5;
                needlelengthen = 0;
                se = 2;
                sl = 70;
                lm = 20;
                lm2 = 11;
                hd = 35;
                dh = 6;
                sd = 2;
                // needlelength is 58.5 here, but the "0" format shows it as a whole number, so the
                // label carries no decimal part.
                display = needlelength.ToString("0") + unit;
                needleref = "SP120-22-25";
                gvalue = "24G";
                lengthvalue = "25mm";
                model = "SP120-22-25";

                NeedleParamsDataForSetList.Add(GenerateNeedleParamsSetDataItem(unit, display, lse, needlelength, se, sl, lm, lm2, hd, dh, sd, needlelengthen, allowEdit, needleref, gvalue, lengthvalue, model));
            }

            //额外的

            string SettingsParams = JsonFileHelper.ReadTextFromFile(CustomNeedlePresetJsonFile);

            // A missing or blank file adds nothing, and the list holds only the ten built-ins.
            if (!string.IsNullOrWhiteSpace(SettingsParams))
            {
                // Any text that is present goes to JObject.Parse inside
                // AddNeedleParamItemFromString. Nothing here catches the exception it throws on
                // malformed JSON, so that exception leaves the list getter.
                AddNeedleParamItemFromString(SettingsParams);
            }



            #endregion

            #region 从文件读取，JSon解析正在执行

            // Runs only when the callback was set before the list was first read. A callback set
            // later is not invoked from here.
            AddNeedleParamsAction?.Invoke();

            #endregion
        }

        /// <summary>
        /// Relative path, so it resolves against the process's current directory.
        /// </summary>
        public static string CustomNeedlePresetJsonFile { get; } = "NeedlePresets\\CustomNeedlePreset.json";
        /// <summary>
        /// Parses the JSON text and appends one editable item for each object in the
        /// "custompresets" array. Other top-level keys, non-array values and non-object array
        /// entries are ignored. The method only adds items; it never clears or deduplicates, so
        /// calling it twice with the same text adds the presets twice.
        /// </summary>
        public void AddNeedleParamItemFromString(string settingParamsText)
        {
            string unit = "mm";
            string display = "";
            double lse = 1;
            double needlelength = 0;
            double se = 0;
            double sl = 0;
            double lm = 0;
            double lm2 = 0;
            double hd = 0;
            double dh = 0;
            double sd = 0;
            double needlelengthen = 0;
            double maxError = 0;
            double st = 0;
            bool allowEdit = true;
            string needleref = "98-32";
            string gvalue = "7G";
            string lengthvalue = "30";
            string model = "Needle";



            // Newtonsoft's JObject.Parse throws when the text is not a JSON object, and that
            // exception is not caught in this method.
            var JsonObject = JObject.Parse(settingParamsText);


            // custompresets evaluates to the key text "custompresets", which
            // SaveNeedleSettingParams also uses when writing.
            if (JsonObject.ContainsKey(custompresets))
            {
                if (JsonObject[custompresets] is JArray customPresetsList)
                {
                    foreach (var item in customPresetsList)
                    {

                        // Entries that are not objects, such as numbers or nested arrays, are
                        // skipped without adding an item.
                        if (item is JObject preset)
                        {

                            // Each numeric field is read through the token's text and
                            // double.TryParse. A key that is missing or holds text that does not
                            // parse leaves the variable unchanged. That means it keeps the
                            // previous preset's value, or the starting value (lse 1, the rest 0)
                            // for the first preset.
                            if (preset.ContainsKey(CalculateNeedleDLL.LseStr))
                            {
                                if (double.TryParse(preset[CalculateNeedleDLL.LseStr].ToString(), out var d))
                                {
                                    lse = d;
                                }
                            }

                            if (preset.ContainsKey(CalculateNeedleDLL.NeedleLengthStr))
                            {
                                if (double.TryParse(preset[CalculateNeedleDLL.NeedleLengthStr].ToString(), out var d))
                                {
                                    needlelength = d;
                                }
                            }

                            if (preset.ContainsKey(CalculateNeedleDLL.SeStr))
                            {
                                if (double.TryParse(preset[CalculateNeedleDLL.SeStr].ToString(), out var d))
                                {
                                    se = d;
                                }
                            }

                            if (preset.ContainsKey(CalculateNeedleDLL.SlStr))
                            {
                                if (double.TryParse(preset[CalculateNeedleDLL.SlStr].ToString(), out var d))
                                {
                                    sl = d;
                                }
                            }

                            if (preset.ContainsKey(CalculateNeedleDLL.LmStr))
                            {
                                if (double.TryParse(preset[CalculateNeedleDLL.LmStr].ToString(), out var d))
                                {
                                    lm = d;
                                }
                            }

                            if (preset.ContainsKey(CalculateNeedleDLL.Lm2Str))
                            {
                                if (double.TryParse(preset[CalculateNeedleDLL.Lm2Str].ToString(), out var d))
                                {
                                    lm2 = d;
                                }
                            }


                            if (preset.ContainsKey(CalculateNeedleDLL.HdStr))
                            {
                                if (double.TryParse(preset[CalculateNeedleDLL.HdStr].ToString(), out var d))
                                {
                                    hd = d;
                                }
                            }
                            if (preset.ContainsKey(CalculateNeedleDLL.DhStr))
                            {
                                if (double.TryParse(preset[CalculateNeedleDLL.DhStr].ToString(), out var d))
                                {
                                    dh = d;
                                }
                            }


                            if (preset.ContainsKey(CalculateNeedleDLL.SdStr))
                            {
                                if (double.TryParse(preset[CalculateNeedleDLL.SdStr].ToString(), out var d))
                                {
                                    sd = d;
                                }
                            }

                            if (preset.ContainsKey(CalculateNeedleDLL.NeedleLengthenStr))
                            {
                                if (double.TryParse(preset[CalculateNeedleDLL.NeedleLengthenStr].ToString(), out var d))
                                {
                                    needlelengthen = d;
                                }
                            }

                            // Unlike the fields above, maxError and st are reset to -1 for every
                            // preset, so a value from one preset never leaks into the next.
                            maxError = -1;
                            if (preset.ContainsKey(CalculateNeedleDLL.MaxErrorStr))
                            {
                                if (double.TryParse(preset[CalculateNeedleDLL.MaxErrorStr].ToString(), out var d))
                                {
                                    maxError = d;
                                }
                            }


                            st = -1;
                            if (preset.ContainsKey(CalculateNeedleDLL.STStr))
                            {
                                if (double.TryParse(preset[CalculateNeedleDLL.STStr].ToString(), out var d))
                                {
                                    st = d;
                                }
                            }

                            // The four text fields also reset per preset: a missing key gives an
                            // empty string rather than the previous preset's text.
                            if (preset.ContainsKey(NeedleParamsSetDataItem.GValueStr))
                            {

                                gvalue = preset[NeedleParamsSetDataItem.GValueStr].ToString();


                            }
                            else
                            {
                                gvalue = "";
                            }

                            if (preset.ContainsKey(NeedleParamsSetDataItem.LengthValueStr))
                            {

                                lengthvalue = preset[NeedleParamsSetDataItem.LengthValueStr].ToString();


                            }
                            else
                            {
                                lengthvalue = "";
                            }

                            if (preset.ContainsKey(NeedleParamsSetDataItem.ModelStr))
                            {
                                model = preset[NeedleParamsSetDataItem.ModelStr].ToString();

                            }
                            else
                            {
                                model = "";
                            }

                            if (preset.ContainsKey(NeedleParamsSetDataItem.NeedleRefStr))
                            {

                                needleref = preset[NeedleParamsSetDataItem.NeedleRefStr].ToString();


                            }
                            else
                            {
                                needleref = "";
                            }


                            // The label is always computed from the parsed length, never read from
                            // the file; a length of 42.0 gives "42mm".
                            display = needlelength.ToString("0") + unit;

                            // Presets loaded from the file stay editable, so the next save
                            // writes them back.
                            NeedleParamsDataForSetList.Add(GenerateNeedleParamsSetDataItem(unit, display, lse, needlelength, se, sl, lm, lm2, hd, dh, sd, needlelengthen, allowEdit, needleref, gvalue, lengthvalue, model, maxError, st));
                        }
                    }

                }
            }
        }
        #endregion






        /// <summary>
        /// Double-checked locking: the outer check avoids taking the lock once the instance exists,
        /// and the inner check stops two threads that both saw null from creating two instances.
        /// </summary>
        public static NeedleParamsSetDataItemFactory GetInstance()
        {



            if (NeedleParamsSetDataItemFactory.Instance == null)
            {
                // InitLock is a static field initializer, so it already exists before this first
                // call into the class.
                lock (InitLock)
                {
                    if (NeedleParamsSetDataItemFactory.Instance == null)
                    {
                        NeedleParamsSetDataItemFactory.Instance = new NeedleParamsSetDataItemFactory();
                    }
                }
            }
            return NeedleParamsSetDataItemFactory.Instance;
        }
        /// <summary>
        /// Serves only as the monitor for GetInstance.
        /// </summary>
        private static object InitLock = new object();
        /// <summary>
        /// Bindable preset list. The getter builds it on first access, and the setter replaces it
        /// as a whole.
        /// </summary>
        public ObservableCollection<NeedleParamsSetDataItem> NeedleParamsDataForSetList
        {
            get
            {
                // The first reader triggers loading, so reading this property can touch the file
                // system and can throw on a malformed preset file.
                if (_needleParamsDataForSetList == null)
                {
                    InitNeedleParamsDataForSetList();
                }
                return _needleParamsDataForSetList;
            }
            set
            {
                if (Equals(_needleParamsDataForSetList, value)) return;

                _needleParamsDataForSetList = value;

                // SelectedNeedleParamsPreset is notified as well because its getter resolves the
                // saved index against whichever list is current.
                OnPropertyChanged(nameof(SelectedNeedleParamsPreset));
                OnPropertyChanged(nameof(NeedleParamsDataForSetList));
            }
        }

       
        private ObservableCollection<NeedleParamsSetDataItem> _needleParamsDataForSetList;

        /// <summary>
        /// The getter always recomputes the selection from the saved index, clamped to the list. An
        /// index at or past the end, or below zero, selects the last item. For example, with 10
        /// built-ins and 2 file presets, a saved 15 or -1 gives item 11, and a saved 3 gives item
        /// 3.
        /// </summary>
        public object SelectedNeedleParamsPreset
        {
            get
            {
             
                // Defaults to 0, the first built-in, when no index has been saved yet.
                var index = Preferences.GetInt(SelectedNeedlePresetIndex, 0);

                if (NeedleParamsDataForSetList.Count > 0 && index >= 0)
                {
                    if (index >= NeedleParamsDataForSetList.Count)
                    {
                        _selectedNeedleParamPreset = NeedleParamsDataForSetList.Last();
                    }
                    else
                    {
                        _selectedNeedleParamPreset = NeedleParamsDataForSetList[index];
                    }
                }
                else if (NeedleParamsDataForSetList.Count > 0 && index < 0)
                {
                    // Only a negative index reaches this branch, because the first branch already
                    // covers zero and above.
                    _selectedNeedleParamPreset = NeedleParamsDataForSetList.Last();
                }
                // For an empty list neither branch runs, so the previously cached value is
                // returned, which is null before any selection.
                return _selectedNeedleParamPreset;
            }
            set
            {
                // The same item is compared by Equals, so setting it again does not rewrite the
                // preference.
                if (Equals(_selectedNeedleParamPreset, value)) return;

                _selectedNeedleParamPreset = value;
                // The value is cast to NeedleParamsSetDataItem, so an object of another type
                // throws here. An item not in the list gives -1, which the getter later turns into
                // the last item.
                var index = NeedleParamsDataForSetList.IndexOf((NeedleParamsSetDataItem)_selectedNeedleParamPreset);
                

                // Only the position is stored, not the preset itself, so inserting presets before
                // it changes which one is restored.
                Preferences.PutInt(SelectedNeedlePresetIndex, index);

                OnPropertyChanged(nameof(SelectedNeedleParamsPreset));
            }
        }

        /// <summary>
        /// Cache for the selection. It matters only when the list is empty, because otherwise the
        /// getter overwrites it on each read.
        /// </summary>
        private object _selectedNeedleParamPreset;

        /// <summary>
        /// Top-level JSON key for the preset array, shared by loading and saving.
        /// </summary>
        private string custompresets => nameof(custompresets);

        /// <summary>
        /// 保存本地文件
        /// </summary>
        public void SaveNeedleSettingParams()
        {
            // Writes the editable presets to the preset file as one object. When no item is
            // editable, the file still gets a "custompresets" key holding an empty array.
            JObject save = new JObject();

            JArray array = new JArray();


          

            foreach (var item in NeedleParamsDataForSetList)
            {
                // Only presets with AllowEdit set are written. Built-ins are created with
                // allowEdit false, so they never enter the file; the file presets added by
                // AddNeedleParamItemFromString are editable and are written back. maxError and st
                // are not part of the written object.
                if (item.AllowEdit)


                {
                    JObject value = new JObject();

                    var L_S_E = item.L_S_E;
                    var NeedleLength = item.NeedleLength;
                    var Se = item.Se;
                    var Sl = item.Sl;
                    var lm = item.Lm;
                    var lm2 = item.Lm2;
                    var hd = item.Hd;
                    var dh = item.Dh;
                    var sd = item.Sd;
                    var needleLengthen = item.NeedleLengthen;
                    var needleref = item.NeedleRef;
                    var gvalue = item.GValue;
                    var lengthvalue = item.LengthValue;
                    var model = item.Model;

                    // The keys match the ones AddNeedleParamItemFromString looks for, so a saved
                    // preset loads back with the same numeric and text fields.
                    value = GenerateJObjectFromParams(L_S_E, NeedleLength, Se, Sl, lm, lm2, hd, dh, sd, needleLengthen, needleref, gvalue, lengthvalue, model);

                    // An extra "comment" field is written with each preset. The loader never asks
                    // for this key, so it has no effect on reading.
                    value.Add("comment","这是对当前参数的解释");

                    array.Add(value);

                }

            }

            // Wraps the array under the same key the loader checks with ContainsKey.
            save.Add(custompresets, array);


            // The whole file content is produced from the current list on each save, not merged
            // with what the file already holds.
            JsonFileHelper.WriteNewFile(CustomNeedlePresetJsonFile, save.ToString(), true);
        }

        /// <summary>
        /// Builds one preset object with ten numeric and four text properties, keyed by the shared
        /// constants from CalculateNeedleDLL and NeedleParamsSetDataItem.
        /// </summary>
        private JObject GenerateJObjectFromParams(double lse, double needlelength, double Se, double Sl, double lm, double lm2, double hd, double dh,double sd, double needleLengthen,  string needleref, string gvalue, string lengthvalue, string model)
        {

            JObject value = new JObject
            {
                { CalculateNeedleDLL.LseStr,lse}
            ,
            { CalculateNeedleDLL.NeedleLengthStr,needlelength}
            ,
            { CalculateNeedleDLL.SeStr,Se}
            ,
            { CalculateNeedleDLL.SlStr,Sl}
            ,
            { CalculateNeedleDLL.LmStr,lm}
            ,
            { CalculateNeedleDLL.Lm2Str,lm2}
            ,
            { CalculateNeedleDLL.HdStr,hd}
            ,
            { CalculateNeedleDLL.DhStr,dh}
            ,
            { CalculateNeedleDLL.SdStr,sd}
            ,
            { CalculateNeedleDLL.NeedleLengthenStr,needleLengthen}
            ,{
             NeedleParamsSetDataItem.NeedleRefStr,needleref
            }
            ,
                    {
                        NeedleParamsSetDataItem.GValueStr,gvalue
                    }
            ,
                    {
                        NeedleParamsSetDataItem.LengthValueStr,lengthvalue
                    }
            ,
                    {
                        NeedleParamsSetDataItem.ModelStr,model
                    }
            };

            return value;
        }

        /// <summary>
        /// Returns at once for a null list. Otherwise it reads and parses the preset file and
        /// discards the result. Any exception from reading or parsing is caught, so this method
        /// does not throw for a missing or malformed file.
        /// </summary>
        public void AddNewNeedleParamsDataItem(ObservableCollection<NeedleParamsSetDataItem> needleParamsDataForSetList)
        {
            if (needleParamsDataForSetList == null)
            {
                return;
            }
            try
            {
               JObject.Parse(JsonFileHelper.ReadTextFromFile(CustomNeedlePresetJsonFile));
            }
            catch (Exception)
            {
            }
        }



    }
}
