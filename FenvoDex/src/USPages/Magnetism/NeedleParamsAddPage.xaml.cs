/*
 * Collects one set of needle parameters and hands it to the owner through AddItemAction, or
 * reports cancellation through CancelAction. ConfirmLength_Click validates a length from
 * FirstNeedleLengthTextbox, hides NeedleLengthSetGrid and pre-fills the nine parameter boxes from
 * one of three length bands. SaveButton_Click then parses those boxes back into a
 * NeedleParamsSetDataItem. A successful save or a cancel shows NeedleLengthSetGrid again, so the
 * next entry starts from the length step.
 */
using AsyncCommandWpfApp.CustomNeedleSelectComboboxResource;
using FenvoDex.USWindows;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenvoDex.USPages.Magnetism
{
    /// <summary>
    /// NeedleParamsAddPage.xaml 的交互逻辑
    /// </summary>
    public partial class NeedleParamsAddPage : Page
    {
        public NeedleParamsAddPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 添加新参数后操作
        /// </summary>
        public Action<NeedleParamsSetDataItem> AddItemAction { get; set; }


        /// <summary>
        /// 验证只能输入数值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnlyNumberAndPoint(object sender, TextCompositionEventArgs e)
        {
            // Only single characters are checked, so text such as "1..2" or "3-" can still be
            // typed and will then fail parsing in SaveButton_Click.
            var regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text) || e.Text == " " || e.Text == "  ";
        }

        /// <summary>
        /// 保存按钮操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The grid is shown first and collapsed again only when parsing fails. A successful
            // save returns to the length step, while a failed one keeps the parameter fields open.
            NeedleLengthSetGrid.Visibility = Visibility.Visible;
            NeedleParamsSetDataItem item = new NeedleParamsSetDataItem();
            // double.Parse throws on empty or badly formed text; the user is told, the form stays
            // open for correction and AddItemAction is not called. Parsing follows the current culture.
            try
            {
                item.NeedleLength = double.Parse(NeedleLenghtTextbox.Text);
                // Display is the length with an "mm" suffix, so 200 becomes "200mm".
                item.Display = string.Format("{0}mm", item.NeedleLength);
                item.L_S_E = double.Parse(LSETextbox.Text);
                item.NeedleLengthen = double.Parse(NeedleLengthenTextbox.Text);
                item.Se = double.Parse(SETextbox.Text);
                item.Sl = double.Parse(SLTextbox.Text);
                item.Lm = double.Parse(LMTextbox.Text);
                item.Hd = double.Parse(HDTextbox.Text);
                item.Dh = double.Parse(DHTextbox.Text);
                item.Sd = double.Parse(SDTextbox.Text);
            }
            catch (FormatException)
            {
                NeedleLengthSetGrid.Visibility = Visibility.Collapsed;
                MessageBox.Show("参数设置有错误");
                return;
            }

            // Reached only when all nine fields have parsed. With no handler set, the item is
            // dropped.
            AddItemAction?.Invoke(item);
        }

        /// <summary>
        /// 取消按钮操作
        /// </summary>
        public Action CancelAction { get; set; }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling leaves the text boxes as they are and only returns the form to the length
            // step.
            NeedleLengthSetGrid.Visibility = Visibility.Visible;
            CancelAction?.Invoke();

        }

        /// <summary>
        /// 屏蔽空格输入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space does not reach a WPF TextBox through text-input events, so it is blocked here
            // at key level instead.
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        //自动填写参数
        private void ConfirmLength_Click(object sender, RoutedEventArgs e)
        {
            double length = 200;
            //判断是否能转为double
            double num;
            // Parsing uses the current culture, the same culture as SaveButton_Click.
            if (double.TryParse(FirstNeedleLengthTextbox.Text, out num))
            {
                length = num;
            }
            else
            {
                //不能转化则报错
                MessageBox.Show("针长度设置有错误：" + FirstNeedleLengthTextbox.Text);
                return;
            }
            //在设置5-250范围内认可计算
            double maxnum = 250, minnum = 5;
            // Both bounds are inclusive: 5 and 250 pass, while 4.9 and 250.1 are rejected and
            // leave the form unchanged.
            if (length < minnum || length > maxnum)
            {
                MessageBox.Show($"针长度设置有错误：{length}；设置范围为：{minnum}~{maxnum}");
                return;
            }
            //合法则继续运行
            NeedleLengthSetGrid.Visibility = Visibility.Collapsed;

            length = num;
            NeedleParamsSetDataItem item = new NeedleParamsSetDataItem();
            item.NeedleLength = length;

            double num2 = 45.0;
            // There are three bands: below 45, from 45 up to but not including 67.4, and 67.4 or
            // more. A length of exactly 67.4 therefore takes the last set.
            if (length < num2)
            {
                item.L_S_E = -1;
                item.NeedleLengthen = 2.0;
                item.Se = 2.0;
                item.Sl = 10.0;
                item.Lm = 41.0;
                item.Hd = 25.0;
                item.Dh = 5.0;
                item.Sd = 0.0;
            }
            else if (length >= num2 && length < 67.4)
            {
                item.L_S_E = 1;
                item.NeedleLengthen = 2.0;
                item.Se = 2.0;
                item.Sl = 10.0;
                // Only this band derives Lm from the length. For example, 60 gives 31.75, and
                // across the band Lm runs from 16.75 up to just under 39.15.
                item.Lm = length - 28.25;
                item.Hd = 41.0;
                item.Dh = 6.0;
                item.Sd = 2.0;
            }
            else
            {
                item.L_S_E = 1;
                item.NeedleLengthen = 2.0;
                item.Se = 2.0;
                item.Sl = 40.0;
                item.Lm = 39.0;
                item.Hd = 41.0;
                item.Dh = 6.0;
                item.Sd = 1.0;
            }
            // Values are written in the current culture, which double.Parse in SaveButton_Click
            // also uses, so a save right after confirming parses them back.
            NeedleLenghtTextbox.Text = item.NeedleLength.ToString();
            LSETextbox.Text = item.L_S_E.ToString();
            NeedleLengthenTextbox.Text = item.NeedleLengthen.ToString();
            SETextbox.Text = item.Se.ToString();
            SLTextbox.Text = item.Sl.ToString();
            LMTextbox.Text = item.Lm.ToString();
            HDTextbox.Text = item.Hd.ToString();
            DHTextbox.Text = item.Dh.ToString();
            SDTextbox.Text = item.Sd.ToString();

        }
    }
}
