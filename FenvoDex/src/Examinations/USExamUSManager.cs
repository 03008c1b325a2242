/*
 * Keeps examination presets for each ultrasound probe as two JSON trees: defaults read from
 * examination.json and user values read from customexamination.json, both held by one shared
 * instance that GetInstance creates. MakeExaminationSettings normalizes a probe mark and follows
 * the "super" links in the defaults. The first time a probe is seen under the current save mode,
 * it seeds the user tree for that probe and mode. It then adds any missing examinations and keys,
 * and rebuilds the public examinations list from copies of the result. SelectExamination rebuilds
 * that list and sends the chosen item's settings; ExaminationModeParameters then writes each
 * changed parameter back under probe, mode number and selected examination, and rewrites the whole
 * user file. ConvertExaminationProbeType normalizes marks before the JSON lookups, so variants of
 * one probe share a single entry.
 */
using TorriLin;
using TorriLin.AbstractOperation;
using TorriLin.Examination;
using TorriLin.OldUSKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OldReportLoader;
using FenvoDex.Model;
using FenvoDex.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using USModels;

namespace FenvoDex.Examinations
{
    /// <summary>
    /// The constructor is private and only GetInstance calls it, so the JSON trees, the
    /// examinations list and the selected index are one shared state for all callers.
    /// </summary>
    public class USExamUSManager : INotifyPropertyChanged
    {
        #region //WPF binding

        /// <summary>
        /// Raised by the setters below only when the new value differs from the stored one, so
        /// bound controls refresh once per real change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate into a local before the null test means a handler removed on
            // another thread between the test and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        private BitmapSource _selectedSurfaceLandmark;
        /// <summary>
        /// Bindable image; assigning a value that Equals the current one raises no PropertyChanged.
        /// </summary>
        public BitmapSource SelectedSurfaceLandmark
        {
            get { return _selectedSurfaceLandmark; }
            set
            {
                if (Equals(_selectedSurfaceLandmark, value)) return;
                _selectedSurfaceLandmark = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedSurfaceLandmark)));
            }
        }

        #endregion

        #region //property

        private string _currentTransducerMark = "";
        /// <summary>
        /// Private, so only this class can change it. The ordinal comparison treats a change in
        /// letter case as a new mark and raises a notification.
        /// </summary>
        private string CurrentTransducerMark
        {
            get { return _currentTransducerMark; }
            set
            {
                if (string.Equals(_currentTransducerMark, value, StringComparison.Ordinal)) return;
                _currentTransducerMark = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentTransducerMark)));
            }
        }
        /// <summary>
        /// 获取操作接口。
        /// </summary>
        protected IOperateProbe OperateProbe
        {
            // Reads the manager singleton's OperateProbe on every access; nothing is cached here.
            get => EVRELIOManager.GetInstance(null).OperateProbe;
        }
        /// <summary>
        /// MakeExaminationSettings clears the examinations list and returns null for these marks.
        /// The test runs after ConvertExaminationProbeType and is an exact, case-sensitive match.
        /// </summary>
        string[] JiSaoProbe = new string[] { "SV-3", "HD-1A", "HD-2", "SV-1A", "SV-1E", "SV-1SA", "SV-2", "SV-3", "SF-1A", "SF-1B", "SF-2", "SS-1A", "SU-1", "SS-1B" };
        //探头检查模式列表
        public List<USExaminationItem> examinations = new List<USExaminationItem>();

        /// <summary>
        /// Shape: probe mark, then the SaveMode cast to int as a string, then examination name,
        /// then parameter name mapped to a value. LoadCustomParameters replaces the whole object;
        /// SetValue, MakeExaminationSettings and both Get...Json methods edit it in place.
        /// </summary>
        private JObject _customExaminationsParams = new JObject();
        private JObject CustomExaminationsParams
        {
            get { return _customExaminationsParams; }
            set
            {
                if (Equals(_customExaminationsParams, value)) return;
                _customExaminationsParams = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CustomExaminationsParams)));
            }
        }

        /// <summary>
        /// Shape: probe mark (or "LinearProbe"/"NotLinearProbe") mapped to examination objects,
        /// plus an optional "super" naming another entry whose examinations are inherited. It is
        /// filled only by LoadDefaultParameters and is never written to disk here.
        /// </summary>
        private JObject _defaultExaminationsParams = new JObject();
        private JObject DefaultExaminationsParams
        {
            get { return _defaultExaminationsParams; }
            set
            {
                if (Equals(_defaultExaminationsParams, value)) return;
                _defaultExaminationsParams = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DefaultExaminationsParams)));
            }
        }

        /// <summary>
        /// Starts at EXAM_TYPE_USERS, which is the mode GetInstance passes to LoadCustomParameters.
        /// Its int value picks the second-level key in the user tree. Changing it does not reload
        /// the user file; later builds and saves simply use another branch of the same tree.
        /// </summary>
        private SaveMode _examinationSaveMode = SaveMode.EXAM_TYPE_USERS;
        public SaveMode ExaminationSaveMode
        {
            get
            {
                return _examinationSaveMode;
            }
            set
            {
                if (_examinationSaveMode == value)
                {
                    return;
                }
                _examinationSaveMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExaminationSaveMode)));
            }

        }

        #endregion

        #region //单例

        /// <summary>
        /// mylock serializes edits of the user tree in SetValue and MakeExaminationSettings.
        /// SaveFilelock keeps two WriteNewFile calls from interleaving their delete and create.
        /// _lock guards only the creation of the instance.
        /// </summary>
        private static object mylock = new object();
        private static object SaveFilelock = new object();
        private USExamUSManager() { }
        protected static object _lock = new object();
        private static USExamUSManager instance = null;

        /// <summary>
        /// Double-checked creation: the outer test skips the lock once an instance exists. The
        /// defaults are loaded before the user file because seeding in MakeExaminationSettings
        /// reads both.
        /// </summary>
        public static USExamUSManager GetInstance()
        {
            if (instance == null)
            {
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new USExamUSManager();
                        instance.LoadDefaultParameters();
                        // The nested GetInstance call returns at once because instance is already
                        // set, so this reads the initial save mode, EXAM_TYPE_USERS. The returned
                        // object is discarded; the property keeps the loaded tree.
                        instance.LoadCustomParameters(USExamUSManager.GetInstance().ExaminationSaveMode);
                    }
                }
            }
            return instance;
        }

        #endregion

        #region //测试模式快捷键
        /// <summary>
        /// -1 means no examination has been chosen, and ExaminationModeParameters saves nothing
        /// while it is negative. It indexes examinations, and MakeExaminationSettings does not
        /// reset it when it rebuilds that list.
        /// </summary>
        private int examinationSelectedIndex = -1;

        public int ExaminationSelectedIndex
        {
            get { return examinationSelectedIndex; }
            set
            {
                if (examinationSelectedIndex == value)
                    return;
                examinationSelectedIndex = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExaminationSelectedIndex)));
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(ExaminationSelectedIndex)));
            }
        }

        /// <summary>
        /// Selects an examination of the connected probe and sends its settings to the probe. The
        /// list is built again first, so the examination carries the settings saved for it since.
        /// </summary>
        public void SelectExamination(int index)
        {
            EVRELIOProbe probe = EVRELIOManager.GetInstance(null).GetCurrentProbe();
            // MakeExaminationSettings runs here to rebuild examinations for the current probe. A
            // null result (blank mark or a JiSaoProbe mark) stops the selection. The probe is
            // tested first so a missing probe never reaches the property accesses, and the index
            // is checked against the rebuilt count, not the old one.
            if (probe == null || MakeExaminationSettings(probe.ExaminationMark, probe.IsLinear) == null || index < 0 || index >= examinations.Count)
            {
                return;
            }
            // The index is stored before the settings are sent, so later calls to
            // ExaminationModeParameters file their changes under this examination's name.
            ExaminationSelectedIndex = index;
            ExaminationSender.ExaminationSetting(examinations[index].getExaminationSettings());
        }

        /// <summary>
        /// 获取探头参数信息。
        /// </summary>
        /// <returns>返回探头参数列表。</returns>
        #region //获取探头Json配置文件信息
        public JObject GetProbeJson(string transducerMark)
        {
            // Normalizes the mark the same way both trees are keyed, for example "UX-8PA_PC8"
            // becomes "UX-8PA".
            transducerMark = ConvertExaminationProbeType(transducerMark);

            // SelectToken returns the node inside the user tree, so keys merged below stay in
            // CustomExaminationsParams and reach disk with the next WriteNewFile.
            JObject jsonCustom = (JObject)CustomExaminationsParams.SelectToken(transducerMark);

            try
            {
                // Only the probe's own default entry is merged here; entries reached through
                // "super" are not consulted, unlike in MakeExaminationSettings.
                JObject jsonDefault = (JObject)DefaultExaminationsParams.SelectToken(transducerMark);
                if (jsonDefault != null)
                {
                    // For each save-mode object, each examination in it is matched by name to the
                    // default examination, and default keys the user examination lacks are added
                    // while user values are kept. Example: user abdomen {gain:"7"} with default
                    // abdomen {gain:"3", depth:"10"} becomes {gain:"7", depth:"10"}.
                    foreach (KeyValuePair<string, JToken> a in jsonCustom)
                    {
                        if (a.Value != null)
                        {
                            foreach (JToken b in a.Value)
                            {
                                JObject cSide = (JObject)b.First;
                                string cstring = ((JProperty)b).Name.ToString();
                                foreach (KeyValuePair<string, JToken> j in jsonDefault)
                                {
                                    if (j.Key.ToString() == cstring)
                                    {
                                        foreach (JToken k in j.Value)
                                        {
                                            string mpara = k.First.ToString();
                                            JProperty kjp = (JProperty)k;
                                            try
                                            {
                                                lock (cSide)
                                                {
                                                    if (!cSide.ContainsKey(kjp.Name))
                                                        cSide.Add(k);
                                                }
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { }
            // Null when the user tree has no entry for the mark. If defaults exist in that case,
            // iterating the null throws and the outer catch swallows it. After any swallowed
            // failure the result keeps whatever keys were added before it.
            return jsonCustom;
        }


        /// <summary>
        /// 加载自定义检查模式
        /// </summary>
        /// <param name="mode"> 检查模式</param>
        /// <returns> 检查模式配置</returns>
        JObject LoadCustomParameters(SaveMode mode)
        {
            StringBuilder contentStringBuilder = new StringBuilder();
            string path = "customexamination.json";
            // Reset before the checks, so every early exit leaves an empty tree. In the factory,
            // man and animal modes the user file is ignored even when it exists.
            CustomExaminationsParams = new JObject();
            if (!File.Exists(path)
                || mode == SaveMode.EXAM_TYPE_FACTORY
                || mode == SaveMode.EXAM_TYPE_MAN
                || mode == SaveMode.EXAM_TYPE_ANIMAL)
            {
                return new JObject();
            }
            {
                // FileShare.ReadWrite lets the read open the file while another handle has it open
                // for writing. Lines are joined without separators, which keeps the meaning of
                // valid JSON because no two of its tokens need a line break between them.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            contentStringBuilder.Append(line);
                        }
                    }
                }
                try
                {
                    // If parsing fails, the catch keeps the empty object set above, and keeps the
                    // unreadable file aside as customexamination.json.bak, since the next user save
                    // overwrites the file with only what has been set since.
                    CustomExaminationsParams = JObject.Parse(contentStringBuilder.ToString());
                    return CustomExaminationsParams;
                }
                catch (Exception e)
                {
                    USLog.LogInfo(e.ToString());
                    File.Copy(path, path + ".bak", true);
                }
                return CustomExaminationsParams;
            }
        }

        /// <summary>
        /// 加载默认检查参数
        /// </summary>
        /// <returns></returns>
        JObject LoadDefaultParameters()
        {
            StringBuilder contentStringBuilder = new StringBuilder();
            string path = "examination.json";
            // A missing or unparsable examination.json leaves an empty default tree.
            // MakeExaminationSettings then finds no entry, not even the linear or non-linear
            // fallback, seeds nothing, and returns an empty list.
            DefaultExaminationsParams = new JObject();
            if (!File.Exists(path))
            {
                return new JObject();
            }
            {
                // The default file is read in every save mode, using the same line-joining read as
                // the user file.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            contentStringBuilder.Append(line);
                        }
                    }
                }
                try
                {
                    // Parse errors here are swallowed without a log or backup, unlike in
                    // LoadCustomParameters.
                    DefaultExaminationsParams = JObject.Parse(contentStringBuilder.ToString());
                    return DefaultExaminationsParams;
                }
                catch (Exception ex)
                { }
                return new JObject();
            }
        }

        /// <summary>
        /// Reads defaultexamination.json, which is neither of the two files loaded above, and
        /// returns the "KL-4C" entry as JSON text. There is no catch, so a missing file, bad JSON
        /// or an absent key reaches the caller as an exception.
        /// </summary>
        string Readfile()
        {
            FileStream fileStream = new FileStream("defaultexamination.json", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            StreamReader reader = new StreamReader(fileStream);
            StringBuilder contentStringBuilder = new StringBuilder();
            string a;
            while ((a = reader.ReadLine()) != null)
            {
                contentStringBuilder.Append(a);
            }
            JObject joObject = new JObject();//先初始化一个空实例
            string ss;
            joObject = JObject.Parse(contentStringBuilder.ToString());
            ss = joObject.Root["KL-4C"].ToString();
            return ss;
        }

        /// <summary>
        /// Replaces the file with the UTF-8 bytes of Message. GetBytes never includes the preamble,
        /// so no byte-order mark is written despite the true flag. Unlike WriteNewFile, this takes
        /// no lock.
        /// </summary>
        void SaveFile(string FileName, string Message)
        {
            if (File.Exists(FileName))
            {
                File.Delete(FileName);
            }
            using (FileStream fs = File.Create(FileName))
            {
                byte[] buffer = new UTF8Encoding(true).GetBytes(Message);
                fs.Write(buffer, 0, buffer.Length);
            }
        }
        /// <summary>
        /// Saves one changed parameter for the selected examination into the user tree. It returns
        /// without saving when the list is empty, there is no probe or mark, the mode is factory,
        /// man or animal, or nothing is selected. Errors, such as an index beyond a shorter rebuilt
        /// list, are logged and swallowed.
        /// </summary>
        public void ExaminationModeParameters(string key, string value)
        {
            try
            {
                if (examinations.Count > 0)
                {
                    EVRELIOProbe probe = EVRELIOManager.GetInstance(null).GetCurrentProbe();
                    if (probe == null)
                        return;
                    string transducerMark = probe.ExaminationMark;
                    if (string.IsNullOrEmpty(transducerMark))
                        return;
                    if (ExaminationSaveMode == SaveMode.EXAM_TYPE_FACTORY || ExaminationSaveMode == SaveMode.EXAM_TYPE_MAN || ExaminationSaveMode == SaveMode.EXAM_TYPE_ANIMAL)
                    {
                        return;
                    }
                    if (ExaminationSelectedIndex < 0)
                        return;
                    // The placeholder "0" is never used: the negative-index return above means the
                    // name always comes from examinations, and an empty name stops the save.
                    string examination = "0";
                    if (ExaminationSelectedIndex >= 0)
                    {
                        examination = examinations[ExaminationSelectedIndex].examinationName;
                        if (examination == "") examination = examinations[ExaminationSelectedIndex].examinationName;
                        if (examination == "")
                            return;
                    }
                    // Only the text before the first underscore is kept here. SetValue applies
                    // ConvertExaminationProbeType again, but the PA-2C and UX-8PA tests below see
                    // this shorter form.
                    if (transducerMark.Contains("_"))
                    {
                        transducerMark = transducerMark.Split(new string[] { "_" }, StringSplitOptions.None)[0];
                    }
                    // The mode key is the enum's int value as a string. Only users and vessel
                    // modes store anything; any other mode not rejected above passes both branches
                    // and writes nothing.
                    string mode = ((int)ExaminationSaveMode).ToString();
                    if (ExaminationSaveMode == (SaveMode.EXAM_TYPE_USERS))
                    {
                        // Keys in this list are skipped in users mode, so their stored value stays
                        // whatever seeding put there.
                        List<string> noNeedToSave = new List<string> { "ENH_COMPOUND", "COLOR_BC_FOCUS_POS", "COLOR_BC_START_POINT", "COLOR_BC_VOLUME", "COLOR_BC_LINE_START", "COLOR_BC_LINE_END", "COLOR_BC_STEER_INDEX" };
                        // For these two probes some values are replaced before saving. For PA-2C,
                        // key bc_PRF with value "5" is stored as "3" in cardiac and as "0" in
                        // abdomen. Harmonic is stored as "1" in both examinations, and the same
                        // harmonic rule holds for UX-8PA.
                        if (transducerMark == "PA-2C")
                        {
                            if (examination == "cardiac")//畸形数据
                            {
                                if (key == "harmonic")
                                {
                                    value = "1";
                                }
                                if (key == "bc_PRF")
                                {
                                    value = "3";
                                }
                            }
                            if (examination == "abdomen")//畸形数据
                            {
                                if (key == "harmonic")
                                {
                                    value = "1";
                                }
                                if (key == "bc_PRF")
                                {
                                    value = "0";
                                }
                            }
                        }
                        if (transducerMark == "UX-8PA")
                        {
                            if (examination == "cardiac")
                            {
                                if (key == "harmonic")
                                {
                                    value = "1";
                                }
                            }
                            if (examination == "abdomen")
                            {
                                if (key == "harmonic")
                                {
                                    value = "1";
                                }
                            }
                        }
                        // The whole user tree is written after each saved key, whether or not
                        // SetValue found an entry for the probe.
                        if (!noNeedToSave.Contains(key))
                        {
                            SetValue(transducerMark, mode, examination, key, value);
                            WriteNewFile("customexamination.json", CustomExaminationsParams.ToString());
                        }
                    }
                    else if (ExaminationSaveMode == SaveMode.EXAM_TYPE_VesselMode)
                    {
                        // Vessel mode also skips the B-D color keys. bd_PRF and harmonic are
                        // always saved. mode already holds the vessel number here, so both
                        // branches below write under the same mode key.
                        string[] harmonicDragList = new string[] { "bd_PRF", "harmonic" };
                        string[] nothing4Save = { "ENH_COMPOUND", "COLOR_BC_FOCUS_POS", "COLOR_BC_START_POINT", "COLOR_BC_VOLUME", "COLOR_BC_LINE_START", "COLOR_BC_LINE_END", "COLOR_BC_STEER_INDEX",
                        "COLOR_BD_STEER_INDEX","COLOR_BD_FOCUS_POS","COLOR_BD_START_POINT","COLOR_BD_VOLUME_INDEX","COLOR_BD_LINE_POS","COLOR_BD_ANGLE"};
                        if (!harmonicDragList.Contains(key) && nothing4Save.Contains(key))
                        {
                            return;
                        }
                        if (harmonicDragList.Contains(key))
                        {
                            SetValue(transducerMark, mode, examination, key, value);
                            WriteNewFile("customexamination.json", CustomExaminationsParams.ToString());
                        }
                        else
                        {
                            mode = ((int)SaveMode.EXAM_TYPE_VesselMode).ToString();
                            SetValue(transducerMark, mode, examination, key, value);
                            WriteNewFile("customexamination.json", CustomExaminationsParams.ToString());
                        }

                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                USLog.LogInfo(ex.ToString());
            }
            catch (Exception ex)
            {
                USLog.LogInfo(ex.ToString());
            }
        }


        //根据传入的key和value生成Json格式的字符串

        void SetValue(string transducerMark, string mode, string examination, string key, string value)
        {
            // Stores value at mark, mode, examination and key, creating the mode and examination
            // levels when absent and overwriting an existing key. The probe level is never created
            // here. Example: with {"UX-1C":{}}, mode "m", exam "abdomen", key "gain" and value
            // "7", the result is {"UX-1C":{"m":{"abdomen":{"gain":"7"}}}}. Cast or lookup failures
            // are swallowed.
            transducerMark = ConvertExaminationProbeType(transducerMark);
            try
            {
                // mylock keeps this edit from interleaving with the seeding and filling in
                // MakeExaminationSettings, which changes the same tree.
                lock (mylock)
                {
                    if (CustomExaminationsParams.ContainsKey(transducerMark))
                    {
                        if (((JObject)CustomExaminationsParams.SelectToken(transducerMark)).ContainsKey(mode))
                        {
                            if (((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(mode)).ContainsKey(examination))
                            {
                                if (((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(mode).SelectToken(examination)).ContainsKey(key))
                                {
                                    ((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(mode).SelectToken(examination))[key] = value;
                                }
                                else
                                {
                                    ((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(mode).SelectToken(examination)).Add(new JProperty(key, value));
                                }
                            }
                            else
                            {
                                ((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(mode)).Add(new JProperty(examination, new JObject(new JProperty(key, value))));
                            }
                        }
                        else
                        {
                            ((JObject)CustomExaminationsParams.SelectToken(transducerMark)).Add(new JProperty(mode, new JObject(
                                new JProperty(examination, new JObject(
                                    new JProperty(key, value)

                                    )))));
                        }
                    }
                    else
                    {
                        // Without a probe entry, which only seeding in MakeExaminationSettings
                        // creates, the change is dropped.
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        //把新生成的json文件保存到磁盘中
        void WriteNewFile(string FileName, string Message)
        {
            lock (SaveFilelock)
            {
                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }
                using (FileStream fs = File.Create(FileName))
                {
                    byte[] buffer = new UTF8Encoding(true).GetBytes(Message);
                    fs.Write(buffer, 0, buffer.Length);
                }
            }
        }

        //生成测试模式信息

        public List<USExaminationItem> MakeExaminationSettings(string transducerMark, bool isLinear)
        {
            // A null, empty or whitespace mark returns null before examinations is cleared, so the
            // old list stays. A JiSaoProbe mark clears the list first and then returns null.
            if (string.IsNullOrWhiteSpace(transducerMark))
            {
                return null;
            }
            transducerMark = ConvertExaminationProbeType(transducerMark);
            string mode = ((int)ExaminationSaveMode).ToString();
            examinations.Clear();
            if (JiSaoProbe.Contains(transducerMark))
            {
                return null;
            }
            lock (mylock)
            {

                try
                {
                    // treeIndex records the inheritance chain from the probe outward: the mark,
                    // then each "super" in turn. It ends at an entry without "super", or, when a
                    // name is missing from the defaults, at "LinearProbe" or "NotLinearProbe"
                    // chosen by isLinear. Example: "A" {super:"B"} with no "B" entry gives
                    // ["A","B","LinearProbe"] for a linear probe.
                    List<string> treeIndex = new List<string>();
                    treeIndex.Add(transducerMark);
                    bool isNext = true;
                    string CurrentProbeModeSuper = transducerMark;
                    while (isNext)
                    {
                        try
                        {
                            if (DefaultExaminationsParams.ContainsKey(CurrentProbeModeSuper))
                            {
                                isNext = ((JObject)DefaultExaminationsParams.SelectToken(CurrentProbeModeSuper)).ContainsKey("super");
                                if (isNext)
                                {
                                    string superstr = ((JObject)DefaultExaminationsParams.SelectToken(CurrentProbeModeSuper))["super"].ToString();
                                    CurrentProbeModeSuper = superstr;
                                    treeIndex.Add(superstr);
                                }
                            }
                            else if (isLinear)
                            {
                                treeIndex.Add("LinearProbe");
                                isNext = false;
                            }
                            else
                            {
                                treeIndex.Add("NotLinearProbe");
                                isNext = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while reading a node ends the chain at the same linear or
                            // non-linear fallback.
                            if (isLinear)
                            {
                                treeIndex.Add("LinearProbe");
                                isNext = false;
                            }
                            else
                            {
                                treeIndex.Add("NotLinearProbe");
                                isNext = false;
                            }
                        }
                    }

                    // Seeding happens only the first time a probe is seen under the current save
                    // mode. Saved user values for an existing probe are never overwritten here.
                    if (CustomExaminationsParams.SelectToken(transducerMark) == null || CustomExaminationsParams.SelectToken(transducerMark).SelectToken(mode) == null)
                    {
                        if (treeIndex.Count > 0)
                        {
                            // The user branch starts as a copy of the last chain entry. Then every
                            // chain entry present in the defaults is laid over it, from the
                            // outermost to the probe itself, so nearer entries win and "super"
                            // keys are skipped. Example: "A" {super:"B", abdomen:{gain:"5"}} and
                            // "B" {abdomen:{gain:"3",depth:"10"}, cardiac:{gain:"4"}} give abdomen
                            // {gain:"5",depth:"10"} and cardiac {gain:"4"}.
                            if (DefaultExaminationsParams.ContainsKey(treeIndex.Last()))
                            {
                                string mystr1 = ((JObject)DefaultExaminationsParams.SelectToken(treeIndex.Last())).ToString();
                                // The probe's entry in the user tree is created only here, the
                                // first time the probe is built with a default entry available.
                                // SetValue needs that entry to store anything.
                                if (CustomExaminationsParams.SelectToken(transducerMark) == null)
                                    CustomExaminationsParams.Add(new JProperty(transducerMark, new JObject()));
                                ((JObject)CustomExaminationsParams.SelectToken(transducerMark)).Add(new JProperty(mode, JObject.Parse(mystr1)));
                                for (int i = treeIndex.Count - 1; i >= 0; i--)
                                {
                                    string treenode = treeIndex[i];
                                    if (DefaultExaminationsParams.ContainsKey(treenode))
                                    {
                                        foreach (KeyValuePair<string, JToken> ojk in ((JObject)DefaultExaminationsParams.SelectToken(treenode)))//探头类型的总json
                                        {

                                            if (ojk.Key != "super")
                                            {
                                                string examMode = ojk.Key;
                                                foreach (JToken jtk in ojk.Value)//具体模式的json
                                                {
                                                    JProperty jp = (JProperty)jtk;
                                                    string proKey = jp.Name; ;
                                                    // Values in this overlay are stored as the text
                                                    // jp.Value.ToString() returns, while the initial
                                                    // copy above keeps the JSON types of the last entry.
                                                    string proValue = jp.Value.ToString();
                                                    if (((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(((int)ExaminationSaveMode).ToString())).ContainsKey(examMode))//判断是否包含读取的模式
                                                    {
                                                        if (((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(((int)ExaminationSaveMode).ToString()).SelectToken(examMode)).ContainsKey(proKey))
                                                        {
                                                            ((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(((int)ExaminationSaveMode).ToString()).SelectToken(examMode))[proKey] = proValue;
                                                        }
                                                        else
                                                        {
                                                            ((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(((int)ExaminationSaveMode).ToString()).SelectToken(examMode)).Add(new JProperty(proKey, proValue));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(((int)ExaminationSaveMode).ToString())).Add(new JProperty(examMode, new JObject(new JProperty(proKey, proValue))));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The fill pass goes through each chain entry from outermost to the probe. It
                    // adds whole examinations the branch lacks and adds missing keys to existing
                    // ones, keeping values already present, including user-saved ones.
                    // examStringList keeps names in first-seen order, outermost first; for the A/B
                    // example that order is abdomen, cardiac.
                    List<string> examStringList = new List<string>();
                    for (int i = treeIndex.Count - 1; i >= 0; i--)
                    {

                        string treeIndexItem = treeIndex[i];
                        if (DefaultExaminationsParams.ContainsKey(treeIndexItem))
                        {
                            JObject treeIndexItemValue = ((JObject)DefaultExaminationsParams.SelectToken(treeIndexItem));
                            foreach (KeyValuePair<string, JToken> defaultExam in treeIndexItemValue)
                            {
                                if (defaultExam.Key == "super")
                                    continue;
                                string examStr = defaultExam.Key;
                                if (!examStringList.Contains(examStr))
                                {
                                    examStringList.Add(examStr);
                                }

                                // When the defaults had no seed for this probe, this is null, and
                                // the property access two lines below throws. The catch then
                                // returns whatever list has been built so far.
                                JObject tmpJobj = (JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(mode);
                                if (tmpJobj != null && !tmpJobj.ContainsKey(examStr))
                                {
                                    ((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(mode)).Add(new JProperty(examStr, ((JObject)treeIndexItemValue).SelectToken(examStr)));
                                }
                                foreach (JToken jtk in defaultExam.Value)//具体模式的json
                                {
                                    JProperty jp = (JProperty)jtk;
                                    string proKey = jp.Name;
                                    string proValue = jp.Value.ToString();
                                    if (((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(mode)).ContainsKey(examStr))
                                    {
                                        if (!((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(mode).SelectToken(examStr)).ContainsKey(proKey))
                                        {
                                            ((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(mode).SelectToken(examStr)).Add(new JProperty(proKey, proValue));
                                        }
                                    }
                                }

                            }
                        }
                    }

                    // Serializing and parsing the branch again gives each USExaminationItem its
                    // own copy, so editing an item leaves the user tree unchanged. Only
                    // examinations named in the default chain become items; one present only in
                    // the user file is not listed.
                    JObject custom = (JObject)JsonConvert.DeserializeObject(((JObject)CustomExaminationsParams.SelectToken(transducerMark).SelectToken(mode)).ToString());

                    foreach (string item in examStringList)
                    {
                        if (custom.ContainsKey(item))
                        {
                            JObject examItem = (JObject)JsonConvert.DeserializeObject(custom[item].ToString());
                            USExaminationItem aa = new USExaminationItem(item, examItem);
                            examinations.Add(aa);
                        }
                    }
                }
                catch (Exception ex){ }
                // After an exception, examinations holds whatever was added before it, possibly
                // nothing. The returned list is never null on this path.
                return examinations;
            }
        }

        #endregion
        /// <summary>
        /// 根据传入的探头型号，获取对应探头检查模式默认配置。若无返回NULL
        /// </summary>
        /// <param name="transducerMark">探头型号。</param>
        /// <returns>返回对应的自定义检查模式的参数配置文件。</returns>
        public JObject GetJsonOfCustomExaminationsParamsByProbetype(string transducerMark)
        {
            // Returns the user entry for the normalized mark, with the probe's own default keys
            // added in place to each matching examination.
            transducerMark = ConvertExaminationProbeType(transducerMark);

            JObject jsonCustom = (JObject)CustomExaminationsParams.SelectToken(transducerMark);

            try
            {
                JObject jsonDefault = (JObject)DefaultExaminationsParams.SelectToken(transducerMark);
                // If defaults exist but the user entry is missing, iterating the null jsonCustom
                // throws, and the outer catch leads to a null return.
                if (jsonDefault != null)
                {
                    foreach (KeyValuePair<string, JToken> a in jsonCustom)
                    {
                        if (a.Value != null)
                        {
                            foreach (JToken b in a.Value)
                            {
                                JObject cSide = (JObject)b.First;
                                string cstring = ((JProperty)b).Name.ToString();
                                foreach (KeyValuePair<string, JToken> j in jsonDefault)
                                {
                                    if (j.Key.ToString() == cstring)
                                    {
                                        foreach (JToken k in j.Value)
                                        {
                                            string mpara = k.First.ToString();
                                            JProperty kjp = (JProperty)k;
                                            try
                                            {
                                                lock (cSide)
                                                {
                                                    if (!cSide.ContainsKey(kjp.Name))
                                                        cSide.Add(k);
                                                }
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { }
            return jsonCustom;
        }

        /// <summary>
        /// 将探头文心命名方式转为系统定义的list 和json
        /// </summary>
        /// <param name="transducerMark"></param>
        /// <returns> 系统探头标识</returns>
        public string ConvertExaminationProbeType(string transducerMark)
        {
            //UX-8PA_PC8
            if (transducerMark.Contains("_"))
            {
                // Keeps the text before the first underscore, so "UX-8PA_PC8" becomes "UX-8PA". A
                // null mark throws at the Contains call.
                transducerMark = transducerMark.Split(new string[] { "_" }, StringSplitOptions.None)[0];
            }
            //UX-8PA
            if (transducerMark.Contains("_PA"))
            {
                transducerMark = transducerMark.Substring(0, transducerMark.IndexOf("_PA"));
            }
            //UX-1CA
            if (transducerMark == "UX-1CA")
            {
                transducerMark = "UX-1C";
            }
            // Any mark starting with "UX-1C", such as "UX-1CA" or "UX-1C2", collapses to "UX-1C";
            // the same applies to marks starting with "KX-1CT".
            if (transducerMark.StartsWith("UX-1C"))
            {
                transducerMark = "UX-1C";
            }
            if (transducerMark.StartsWith("KX-1CT"))
            {
                transducerMark = "KX-1CT";
            }
            return transducerMark;
        }

        /// <summary>
        /// 根据testmode 生成显示的检查模型
        /// </summary>
        /// <param name="examinationName"></param>
        /// <returns></returns>
        public string GenerateDisplayNameByExaminationName(string examinationName)
        {
            // Matching is exact and case-sensitive. A name with no case, including "eye" in lower
            // case, is returned unchanged as its own display text.
            string displayName = examinationName;
            switch (examinationName)
            {
                case "thyroid"://TestMode_Thyroid);//甲状腺//0
                    displayName = Resources.Thyroid;
                    break;
                case "smallParts"://TestMode_SmallParts);//小器官//1
                    displayName = Resources.Smallparts;
                    break;
                case "pediatrics"://TestMode_Pediatrics);//儿科 //2
                    displayName = Resources.Pediatrics;
                    break;
                case "vascular"://TestMode_Vascular);//血管//3
                    displayName = Resources.Vascular;
                    break;
                case "carotid"://TestMode_Carotid);//颈动脉//4
                    displayName = Resources.Carotid;
                    break;
                case "breast"://TestMode_Breast);//乳腺//5
                    displayName = Resources.Breast;
                    break;
                case "msk"://TestMode_Msk);//肌骨//6
                    displayName = Resources.Msk;
                    break;
                case "abdomen"://TestMode_Abdomen);//腹部//7
                    displayName = Resources.Abdomen;
                    break;
                case "gynecology"://TestMode_Gynecology);//妇科//8
                    displayName = Resources.Gynecology;
                    break;
                case "obstetric"://TestMode_Obstetric);//产科//9
                    displayName = Resources.Obstertric;
                    break;
                case "cardiac"://TestMode_Cardiac);//心脏//10           
                    displayName = Resources.Cardiac;
                    break;
                case "urology"://TestMode_Urology);//泌尿//11
                    displayName = Resources.Urology;
                    break;
                case "kidney"://TestMode_Kidney);//肾脏//12
                    displayName = Resources.Kidney;
                    break;
                case "nerve"://TestMode_Nerve);//神经//13
                    displayName = Resources.Nerve;
                    break;
                case "lung"://TestMode_Lung);//肺//14
                    displayName = Resources.Lung;
                    break;
                case "vessel"://TestMode_Vessel);//血管//15
                    displayName = Resources.Vessel;
                    break;
                case "transcranial"://TestMode_Transcranial);//经颅//16
                    displayName = Resources.Transcranial;
                    break;
                case "linear"://TestMode_Linear);//线阵 //17
                    displayName = Resources.ExaminationLinear;
                    break;
                case "convex"://TestMode_Convex);//凸阵//18
                    displayName = Resources.ExaminationConvex;
                    break;
                // This is the only key with a capital letter, so callers must pass "Eye" to get
                // the localized name.
                case "Eye"://TestMode_Eye);//眼科
                    displayName = Resources.Eye;
                    break;
                case "skin"://TestMode_Skin);//皮肤//19
                    displayName = Resources.Exam_Skin;
                    break;
            }
            return displayName;
        }
        #endregion
    }
}
