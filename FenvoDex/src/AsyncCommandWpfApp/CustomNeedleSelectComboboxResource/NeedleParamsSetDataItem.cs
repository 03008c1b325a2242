/*
 * Holds one needle's parameter set as bindable properties: text fields for unit, name, model,
 * reference, G value and length, and numeric measurements. Every public setter follows the same
 * path: it returns at once when the new value equals the stored one, drops the write silently when
 * AllowEdit is false, and otherwise stores the value and raises PropertyChanged with the
 * property's own name through CallerMemberName. AllowEdit is fixed at construction; the full
 * constructor assigns all values through those setters before it reads the edit flag, so a
 * read-only item is still filled in once and then frozen.
 */
using System;
using System.ComponentModel;

namespace AsyncCommandWpfApp.CustomNeedleSelectComboboxResource
{
    public class NeedleParamsSetDataItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields; writing them directly skips both the edit lock and change notification.
        /// </summary>
        private string display;
        private string model;
        private string needleRef;
        private string gvalue;
        private string lengthValue;
        private double lse;
        private double needlelength;
        private double se;
        private double sl;
        private double lm;
        private double lm2;
        private double hd;
        private double dh;
        private double sd;
        private double needlelengthen;

        #region 重写update方法
        /// <summary>
        /// 重写update方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="properValue"></param>
        /// <param name="newValue"></param>
        /// <param name="properName"></param>
        protected void UpdateProper<T>(ref T properValue, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string properName = "")
        {
            // object.Equals treats two nulls as equal and compares value types by value, so
            // reassigning an equal value raises no event; unlike the property setters, this helper
            // does not check AllowEdit.
            if (object.Equals(properValue, newValue))
            {
                return;
            }
            properValue = newValue;
            OnPropertyChanged(properName);
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // The null-conditional call makes raising a no-op when nothing is subscribed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        /// <summary>
        /// Default used by the parameterless constructor: unit starts as mm.
        /// </summary>
        private string unit = "mm";
        /// <summary>
        /// MaxError and ST start at -1 until a value is assigned.
        /// </summary>
        private double _maxError = -1;
        private double _st = -1;
        /// <summary>
        /// Items start editable; only the full constructor can make one read-only, and nothing here
        /// changes the flag afterwards.
        /// </summary>
        private bool allowEdit = true;

        /// <summary>
        /// Leaves the strings null and the numeric fields zero, apart from the defaults above, and
        /// the item stays editable for good.
        /// </summary>
        public NeedleParamsSetDataItem() { }
        /// <summary>
        /// The last four parameters are optional; omitted ones take the literal defaults shown, for
        /// example the G value becomes 10G.
        /// </summary>
        public NeedleParamsSetDataItem(string unit,string display, double lse, double needlelength, double se, double sl, double lm, double lm2, double hd, double dh, double sd,double maxError,double st,double needlelengthen,bool _allowEdit,string needleref="79-32",string gvalue="10G",string lengthvalue="32",string model = "")
        {
            Unit = unit;
            Display = display;
            // The numbers go through the same guarded setters, so each one that differs from its
            // current value raises PropertyChanged even during construction.
            this.L_S_E = lse;
            this.NeedleLength = needlelength;
            this.Se = se;
            this.Sl = sl;
            this.Lm = lm;
            this.Lm2 = lm2;
            this.Hd = hd;
            this.Dh = dh;
            this.Sd = sd;
            MaxError = maxError;
            ST = st;
            NeedleLengthen = needlelengthen;
            NeedleRef = needleref;
            GValue = gvalue;
            LengthValue = lengthvalue;
            Model = model;

            // Must stay after the assignments above: allowEdit is still true while they run, so
            // every value lands; moving this line first would leave a read-only item with its
            // initial defaults.
            allowEdit = _allowEdit;
        }
        public string Unit
        {
            get { return unit; }
            set
            {
                // Ordinal comparison means a change in case alone, such as mm to MM, counts as a
                // change; null to null returns early without an event.
                if (string.Equals(unit, value, StringComparison.Ordinal)) return;
                // A locked item ignores the write without any error or event, so callers cannot
                // tell a rejected write from an accepted one except by reading the value back.
                if (!AllowEdit)
                {
                    return;
                }
                unit = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 针的名称
        /// </summary>
        public string Display
        {
            get { return display; }
            set
            {
                if (string.Equals(display, value, StringComparison.Ordinal)) return;
                if (!AllowEdit)
                {
                    return;
                }
                display = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fixed key strings paired with Model, NeedleRef, GValue and LengthValue; they are static
        /// and the same for every instance.
        /// </summary>
        public static string ModelStr => "needlemodel";
        public string Model
        {
            get { return model; }
            set
            {
                if (string.Equals(model, value, StringComparison.Ordinal)) return;
                if (!AllowEdit)
                {
                    return;
                }
                model = value;
                OnPropertyChanged();
            }
        }

        public static string NeedleRefStr => "needleref";
        /// <summary>
        /// 针的型号
        /// </summary>
        public string NeedleRef
        {
            get { return needleRef; }
            set
            {
                if (string.Equals(needleRef, value, StringComparison.Ordinal)) return;
                if (!AllowEdit)
                {
                    return;
                }
                needleRef = value;
                OnPropertyChanged();
            }
        }

        public static string GValueStr => "gvalue";
        /// <summary>
        /// 针的G值
        /// </summary>
        public string GValue
        {
            get { return gvalue; }
            set
            {
                if (string.Equals(gvalue, value, StringComparison.Ordinal)) return;
                if (!AllowEdit)
                {
                    return;
                }
                gvalue = value;
                OnPropertyChanged();
            }
        }

        public static string LengthValueStr => "lengthvalue";
        /// <summary>
        /// 针的Length值
        /// </summary>
        public string LengthValue
        {
            get { return lengthValue; }
            set
            {
                if (string.Equals(lengthValue, value, StringComparison.Ordinal)) return;
                if (!AllowEdit)
                {
                    return;
                }
                lengthValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 穿刺针标准长度
        /// </summary>
        public double L_S_E
        {
            get { return lse; }
            set
            {
                // Exact double comparison: 1.0 and 1.0000001 count as different, and NaN never
                // equals itself, so assigning NaN passes this check every time and raises an event
                // on each write to an editable item.
                if (lse == value) return;
                if (!AllowEdit)
                {
                    return;
                }
                lse = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 针的长度
        /// </summary>
        public double NeedleLength
        {
            get { return needlelength; }
            set
            {
                if (needlelength == value) return;
                if (!AllowEdit)
                {
                    return;
                }
                needlelength = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 皮肤表面参考点
        /// </summary>
        public double Se
        {
            get { return se; }
            set
            {
                if (se == value) return;
                if (!AllowEdit)
                {
                    return;
                }
                se = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 传入进针点之间的膜厚度
        /// </summary>
        public double Sl
        {
            get { return sl; }
            set
            {
                if (sl == value) return;
                if (!AllowEdit)
                {
                    return;
                }
                sl = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 血肿到针入点参考长度
        /// </summary>
        public double Lm
        {
            get { return lm; }
            set
            {
                if (lm == value) return;
                if (!AllowEdit)
                {
                    return;
                }
                lm = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 针尖到放射点的距离
        /// </summary>
        public double Lm2
        {
            get { return lm2; }
            set
            {
                if (lm2 == value) return;
                if (!AllowEdit)
                {
                    return;
                }
                lm2 = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 血肿的垂直深度（探头的下缘为0）
        /// </summary>
        public double Hd
        {
            get { return hd; }
            set
            {
                if (hd == value) return;
                if (!AllowEdit)
                {
                    return;
                }
                hd = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 血肿中心到针尖最短距离 当穿刺针在血肿内时  dv=hd
        /// </summary>
        public double Dh
        {
            get { return dh; }
            set
            {
                if (dh == value) return;
                if (!AllowEdit)
                {
                    return;
                }
                dh = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 血肿上下边界到针尖最短距离
        /// </summary>
        public double Sd
        {
            get { return sd; }
            set
            {
                if (sd == value) return;
                if (!AllowEdit)
                {
                    return;
                }
                sd = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 右三分一理论误差
        /// </summary>
        public double MaxError
        {
            get
            {
                return _maxError;
            }
            set
            {
                // Same guard as the other numbers; assigning -1 to a fresh item counts as no
                // change and raises nothing.
                if (_maxError == value) return;
                if (!AllowEdit)
                {
                    return;
                }
                _maxError = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 针尖到探头下层原理宽度.靠近针尖的那一侧   不是视角.
        /// </summary>
        public double ST
        {
            get
            {
                return _st;
            }
            set
            {
                if (_st == value) return;
                if (!AllowEdit)
                {
                    return;
                }
                _st = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        ///  当长度==L-S-E[左下]+针标准长度[10英寸是25.4mm][下中] 时，LengthenLineDistance=[左下]/[下中]
        /// </summary>
        public double NeedleLengthen
        {
            get { return needlelengthen; }
            set
            {
                // Only stores the value; nothing here derives it from L_S_E or NeedleLength.
                if (needlelengthen == value) return;
                if (!AllowEdit)
                {
                    return;
                }
                needlelengthen = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 是否允许编辑
        /// </summary>
        public bool AllowEdit { get { return this.allowEdit; } }
    }
}
