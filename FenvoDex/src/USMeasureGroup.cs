/*
 * Keeps an ordered list of measurements that are drawn, hit-tested and cleared together. Each
 * added measurement rents one of four anchor types from a small stack so their markers differ, and
 * gives it back when removed. Draw stacks the members' results downward from the shared
 * TopResultRect, then links the volume length, width and thickness members to UpdateVolume, which
 * computes a volume once all three have positive results. HitTest selects the first member hit in
 * list order and makes the others drop their selection.
 */
using FenvoDex.USMeasures;
using System;
using System.Collections.Generic;
using System.Windows;
using OldUSKit.USDSC;

using System.Windows.Controls;
using USModels;

namespace FenvoDex
{
    public class USMeasureGroup : USMeasure
    {
        private List<USMeasure> _measureList = new List<USMeasure>();
        /// <summary>
        /// The getter replaces a null list with an empty one, so reads through the property never
        /// return null.
        /// </summary>
        public List<USMeasure> MeasureList
        {
            get
            {
                if (_measureList == null)
                {
                    _measureList = new List<USMeasure>();
                }
                return _measureList;
            }
            set
            {
                _measureList = value;
            }
        }

        /// <summary>
        /// Used as a stack: the entries below ValidAnchorTypeCount are the free types, and the top
        /// is at index ValidAnchorTypeCount - 1.
        /// </summary>
        protected int[] AnchorTypeStore { get; } = { 0, 1, 2, 3 };
        protected int ValidAnchorTypeCount { get; set; } = 4;
        /// <summary>
        /// Pops the top of the stack. From a fresh state, successive rents return 3, 2, 1 and 0,
        /// then -1 once the stack is empty.
        /// </summary>
        public int RentAnchorType()
        {
            if (ValidAnchorTypeCount > 0)
            {
                ValidAnchorTypeCount--;
                return AnchorTypeStore[ValidAnchorTypeCount];
            }
            return -1;
        }
        /// <summary>
        /// Returns the group's own Anchors list, not its members' anchors.
        /// </summary>
        public override List<Anchor> GetAnchorList()
        {
            return Anchors;
        }

        /// <summary>
        /// Values outside 0 to 3 are ignored, including the -1 rented when the stack was empty.
        /// </summary>
        public void ReturnAnchorType(int anchorType)
        {
            if (anchorType < 0 || anchorType > 3)
            {
                return;
            }
            if (ValidAnchorTypeCount > 0)
            {
                //判断存储用的栈底是否存有该测量类型，如果存在则不重复放入
                for (int i = 0; i < ValidAnchorTypeCount; i++)
                {
                    if (anchorType == AnchorTypeStore[i])
                    {
                        return;
                    }
                }
            }
            // Example: after renting 3 and 2 the count is 2; returning 3 writes AnchorTypeStore[2]
            // = 3 and raises the count to 3, so the next rent gives 3 again.
            AnchorTypeStore[ValidAnchorTypeCount] = anchorType;
            ValidAnchorTypeCount++;
        }

        /// <summary>
        /// Only USMeasure instances are added; null and other mark types are ignored.
        /// </summary>
        public void AddMeasure(USMark measureMark)
        {
            if (MeasureList == null)
            {
                MeasureList = new List<USMeasure>();
            }
            if (measureMark != null)
            {
                if (measureMark is USMeasure measure)
                {
                    if (measure != null)
                    {
                        // A member added while all four types are rented gets -1.
                        measure.SetAnchorType(RentAnchorType());//每份上传报告的测量标尺留在截图画面中，需要避免标尺重叠
                        MeasureList.Add(measure);
                    }
                }
            }
        }

        public void RemoveMeasure(USMark measureMark, Canvas canvas)
        {
            // Any exception during removal is caught, and the method returns without rethrowing.
            try
            {
                if (measureMark == null)
                {
                    return;
                }
                if (MeasureList == null)
                {
                    return;
                }
                if (measureMark is USMeasure measure)
                {
                    for (int i = 0; i < MeasureList.Count; i++)
                    {
                        USMeasure measure1 = MeasureList[i];
                        // Only the first entry equal to the given measure is removed. Its anchor
                        // type is returned first, so the next member added can reuse that type.
                        if (measure1 == measure)
                        {
                            ReturnAnchorType(measure.GetAnchorType());
                            measure1.Clear(canvas);
                            MeasureList.RemoveAt(i);
                            break;
                        }
                    }
                }


            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Clears every member from the canvas and resets the free count to 4. AnchorTypeStore
        /// is refilled with 0 to 3, so later rents again follow 3, 2, 1, 0.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            if (MeasureList != null)
            {
                foreach (USMeasure measure in MeasureList)
                {
                    measure.Clear(canvas);
                }
                MeasureList.Clear();
                for (int i = 0; i < AnchorTypeStore.Length; i++)
                {
                    AnchorTypeStore[i] = i;
                }
                ValidAnchorTypeCount = 4;
            }
        }

        public int MeasureCount()
        {
            if (MeasureList != null)
            {
                return MeasureList.Count;
            }
            return 0;
        }

        /// <summary>
        /// Static, so every group shares it; SetTopResultRect moves the starting point for all
        /// groups.
        /// </summary>
        protected static USRect TopResultRect { get; set; } = new USRect(0, 0, 0, 0);
        public static void SetTopResultRect(USRect rect)
        {
            TopResultRect = rect;
        }

        public override void Draw(Canvas canvas, object obj = null)
        {
            CurrentMeasureCanvas = canvas;
            if (MeasureList != null)
            {
                USRect topRect = TopResultRect;
                double resultRectHeight = TopResultRect.height;
                float offsetY = 0;
                // Each result rect is shifted by the sum of the earlier members' heights. Example:
                // heights 40 and 60 give offsets 0, 40 and 100. Height is read before the member
                // draws, so it is the value from its previous draw.
                for (int i = 0; i < MeasureList.Count; i++)
                {
                    USMeasure measure = MeasureList[i];

                    USRect rect = topRect.Offset(0, offsetY);//测量组内部的偏移量
                    offsetY += (float)measure.Height;

                    measure.SetResultRect(rect);
                    measure.CurrentMeasureCanvas = canvas;
                    measure.Draw(canvas);

                }
                // A callback is assigned only where none exists, so repeated draws keep the first
                // binding.
                foreach (USMeasure measure in MeasureList)
                {
                    if (measure is USMeasureVolumeLength volumeLength)
                    {
                        if (volumeLength.UpdateCalculateVolume == null)
                        {
                            volumeLength.UpdateCalculateVolume = UpdateVolume;
                        }
                    }
                    else if (measure is USMeasureVolumeThickness volumeThickness)
                    {
                        if (volumeThickness.UpdateCalculateVolume == null)
                        {
                            volumeThickness.UpdateCalculateVolume = UpdateVolume;
                        }
                    }
                    else if (measure is USMeasureVolumeWidth volumeWidth)
                    {
                        if (volumeWidth.UpdateCalculateVolume == null)
                        {
                            volumeWidth.UpdateCalculateVolume = UpdateVolume;
                        }
                    }
                }
            }
        }

        private void UpdateVolume()
        {
            // -1 marks a dimension not yet found; a result of zero or less also counts as missing.
            double length = -1;
            double width = -1;
            double thickness = -1;
            foreach (var measure in MeasureList)
            {
                if (measure is USMeasureVolumeLength volumeLength)
                {
                    length = volumeLength.Result;
                }
                else if (measure is USMeasureVolumeThickness volumeThickness)
                {
                    thickness = volumeThickness.Result;
                }
                else if (measure is USMeasureVolumeWidth volumeWidth)
                {
                    width = volumeWidth.Result;
                }
                // Checked after every member, so the member that completes the three values is the
                // current one. CalculateVolume runs only if that member is also a USMeasureVolume,
                // and the scan stops either way.
                if (length > 0 && width > 0 && thickness > 0)
                {
                    if (measure is USMeasureVolume measureVolume)
                    {
                        measureVolume.CalculateVolume(length, width, thickness);
                    }
                    break;
                }
            }
        }

        public override USMark HitTest(Point point)
        {
            USMeasure selected = null;
            if (MeasureList != null)
            {
                // Members before the hit were already tested with the real point and missed.
                // Members after it are probed with a point at double.MaxValue so they clear their
                // own hit state.
                for (int i = 0; i < MeasureList.Count; i++)
                {
                    USMeasure measure = MeasureList[i];
                    if (selected == null)
                    {
                        if (measure.HitTest(point) is USMeasure m)
                        {
                            selected = m;
                        }
                    }
                    else
                    {
                        measure.HitTest(new Point(double.MaxValue, double.MaxValue));
                    }
                }
            }
            return selected;
        }

        public override void Deselect()
        {
            if (MeasureList != null)
            {
                foreach (USMeasure measure in MeasureList)
                {
                    measure.Deselect();
                }
            }
        }

        /// <summary>
        /// An empty list counts as fully created.
        /// </summary>
        public override bool IsCreateYet()
        {
            if (MeasureList != null)
            {
                for (int i = 0; i < MeasureList.Count; i++)
                {
                    if (!MeasureList[i].IsCreateYet())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public USMeasure GetTraceMeasure()
        {
            USMeasure measure = null;
            if (MeasureList != null)
            {
                // Later matches overwrite earlier ones, so the last trace member in the list is
                // returned, or null if there is none.
                for (int i = 0; i < MeasureList.Count; i++)
                {
                    USMeasure m = MeasureList[i];
                    if (m.IsTrace())
                    {
                        measure = m;
                    }
                }
            }
            return measure;
        }
        internal bool IsHaveTrace()
        {
            if (MeasureList != null)
            {
                foreach (var measure in MeasureList)
                {
                    if (measure != null)
                    {
                        // The type must match exactly, so subclasses of these three types are not
                        // counted.
                        var type = measure.GetType();
                        if (type == typeof(USMeasureTrace))
                        {
                            return true;
                        }
                        else if (type == typeof(USMeasureTraceRatio))
                        {
                            return true;
                        }
                        else if (type == typeof(USMeasureBBTrace))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        internal bool Contains(Type measureType)
        {
            if (MeasureList != null)
            {
                foreach (var measure in MeasureList)
                {
                    if (measure != null)
                    {
                        // Exact type match, as in IsHaveTrace; subclasses do not count.
                        if (measure.GetType() == measureType)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Members get their positions from TopResultRect in Draw, so this override leaves them
        /// where they are.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {

        }
    }
}
