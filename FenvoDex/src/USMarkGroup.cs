/*
 * Combines three groups (measures, annotations and arrows) into one mark; each group is created on
 * first use. Adds, removals and counts are routed by each mark's MarkType, while drawing and hit
 * tests are passed on to the groups. Hit testing checks measures first, then annotations, then
 * arrows, and returns the first hit. Operations that take a canvas store it in
 * CurrentMeasureCanvas, which Deselect later uses to redraw the measures.
 */
using TorriLin.OldUSKit;
using FenvoDex.USMeasures;
using FenvoDex.wirelessusg3.USArrowMeasures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FenvoDex
{
    public class USMarkGroup : USMark
    {
        private USMeasureGroup _measureGroup;
        public USMeasureGroup MeasureGroup
        {
            get
            {
                // Created on first read, so this getter returns null only after null is assigned
                // through the setter; only then do the null checks elsewhere matter.
                if (null == _measureGroup)
                {
                    _measureGroup = new USMeasureGroup();
                }
                return _measureGroup;
            }

            set
            {
                _measureGroup = value;
            }
        }
        public List<USMeasure> MeasureList
        {
            get
            {
                // Null only if the measure group's own list is null.
                return MeasureGroup?.MeasureList;
            }
        }

        private USAnnotateGroup _annotateGroup;
        public USAnnotateGroup AnnotateGroup
        {
            get
            {
                if (null == _annotateGroup)
                {
                    _annotateGroup = new USAnnotateGroup();
                }
                return _annotateGroup;
            }

            set
            {
                _annotateGroup = value;
            }
        }

        private USArrowGroup _arrowGroup;
        public USArrowGroup ArrowGroup
        {
            get
            {
                if (null == _arrowGroup)
                {
                    _arrowGroup = new USArrowGroup();
                }
                return _arrowGroup;
            }

            set
            {
                _arrowGroup = value;
            }
        }

        public bool ContainsMeasure(Type measureType)
        {
            return MeasureGroup != null && MeasureGroup.Contains(measureType);
        }

        public bool IsHaveTrace {
            get {
                return MeasureGroup != null && MeasureGroup.IsHaveTrace();
            }
        }

        public override USMark HitTest(Point point)
        {
            // Measures come first; when one is hit, annotations get a point that misses every box,
            // so none stays focused alongside it.
            USMark mark = MeasureGroup.HitTest(point);
            if (mark != null)
            {
                AnnotateGroup.HitTest(new Point(Double.MaxValue, Double.MaxValue));
            }
            else
            {
                mark = AnnotateGroup.HitTest(point);
                if (mark == null)
                {
                    // Arrows are tested only when neither a measure nor an annotation was hit.
                    mark = ArrowGroup.HitTest(point);
                }
            }
            return mark;
        }

        public override void Deselect()
        {
            MeasureGroup?.Deselect();
            AnnotateGroup?.Deselect();
            ArrowGroup?.Deselect();

            // Only measures are redrawn after deselecting, and only when a canvas was stored
            // earlier; annotation close buttons change on their next Draw.
            if (CurrentMeasureCanvas != null)
            {
                MeasureGroup?.Draw(CurrentMeasureCanvas);
            }
        }

        internal void AddMark(USMark mark)
        {
            //添加的标注点
            if (mark.MarkType() == MarkTypeEnum.MARK_ANNOTATE)
            {
                AnnotateGroup.AddAnnotate(mark);
            }
            else if (mark.MarkType() == MarkTypeEnum.MARK_MEASURE)
            {
                MeasureGroup.AddMeasure(mark);
            }
            else if (mark.MarkType() == MarkTypeEnum.MARK_ARROW)
            {
                //序号
                ArrowGroup.AddArrow(mark);
            }
        }

        public void RemoveMark(USMark mark, Canvas canvas)
        {
            // The canvas is stored even when the mark is null.
            CurrentMeasureCanvas = canvas;
            if (mark == null)
            {
                return;
            }
            //添加的标注点
            if (mark.MarkType() == MarkTypeEnum.MARK_ANNOTATE)
            {
                AnnotateGroup.RemoveAnnotate(mark, canvas);
            }
            else if (mark.MarkType() == MarkTypeEnum.MARK_MEASURE)
            {
                MeasureGroup.RemoveMeasure(mark, canvas);
            }
            //序号
            else if (mark.MarkType() == MarkTypeEnum.MARK_ARROW)
            {
                ArrowGroup.RemoveArrow(mark, canvas);
            }
            // After any removal the whole group is redrawn on the canvas.
            Draw(canvas);
        }

        public void Clear(Canvas canvas)
        {
            CurrentMeasureCanvas = canvas;
            MeasureGroup.Clear(canvas);
            AnnotateGroup.Clear(canvas);
            ArrowGroup.Clear(canvas);
        }

        //可以选择所需类型的数量
        public int MarkCount(MarkTypeEnum markType)
        {
            if (markType == MarkTypeEnum.MARK_ANNOTATE)
            {
                return AnnotateGroup.AnnotateCount();
            }
            else if (markType == MarkTypeEnum.MARK_MEASURE)
            {
                return MeasureGroup.MeasureCount();
            }
            else if (markType == MarkTypeEnum.MARK_ARROW)
            {
                return ArrowGroup.ArrowCount();
            }
            // Any other type, such as MARK_UNKOWN, returns annotations plus measures; arrows are
            // not in that total.
            int num1 = AnnotateGroup.AnnotateCount();
            int num2 = MeasureGroup.MeasureCount();
            return num1 + num2;
        }

        public override void Draw(Canvas canvas, object obj = null)
        {
            CurrentMeasureCanvas = canvas;
            MeasureGroup.Draw(canvas, null);
            AnnotateGroup.Draw(canvas, null);
            ArrowGroup.Draw(canvas, null);
        }

        public override bool IsCreateYet()
        {
            // Arrows are not checked; only measures and annotations can mark the group as
            // incomplete.
            if (!MeasureGroup.IsCreateYet())
            {
                return false;
            }
            if(!AnnotateGroup.IsCreateYet())
            {
                return false;
            }
            return true;
        }
    }
}
