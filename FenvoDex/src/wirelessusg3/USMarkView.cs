/*
 * Keeps a set of ultrasound marks (measures, annotations and arrows) in a lazily created
 * USMarkGroup and hands drawing, hit testing, adding and deselection to that group. It also tracks
 * which single mark is selected and which measure, annotation or arrow is being created. Setting
 * CreatingMeasure or CreatingAnnotate raises instance and static events, so listeners can switch
 * between a creating cursor and a normal one. Draw remembers its canvas so that Update can redraw
 * later; Update does nothing until Draw has run once.
 */
using FenvoDex.USMeasures;
using FenvoDex.wirelessusg3.USArrowMeasures;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace FenvoDex.wirelessusg3
{
    public class USMarkView : USMark
    {
        /// <summary>
        /// Stays null until TheMarkGroup is first read.
        /// </summary>
        private USMarkGroup _theMarks = null;

        /// <summary>
        /// The getter creates an empty group on first access. If the setter assigns null, the next
        /// read builds a fresh empty group.
        /// </summary>
        public USMarkGroup TheMarkGroup
        {
            get
            {
                if (_theMarks == null)
                {
                    _theMarks = new USMarkGroup();
                }

                return _theMarks;
            }

            set
            {
                _theMarks = value;
            }
        }

        /// <summary>
        /// Reads through TheMarkGroup, so using this property also creates the group if it does not
        /// exist yet.
        /// </summary>
        public List<USMeasure> MeasureList { get => TheMarkGroup.MeasureList; }


        public void AddMark(USMark mark)
        {
            // Calls Deselect, which forwards to the group, before the new mark is added.
            Deselect();

            TheMarkGroup.AddMark(mark);
        }



        /// <summary>
        /// 重置
        /// </summary>
        public void Clear()
        {
            // Setting these to null raises the "normal" events, so Clear also returns listeners to
            // the normal cursor. CreatingArrow raises no event.
            CreatingMeasure = null;
            CreatingAnnotate = null;
            CreatingArrow = null;

            if (TheMarkGroup != null)
            {
                if (TheMarkGroup.MeasureGroup != null)
                {
                    // The lists are emptied in place; the group object itself is kept.
                    TheMarkGroup.MeasureGroup.MeasureList?.Clear();
                }

                if (TheMarkGroup.AnnotateGroup != null)
                {
                    TheMarkGroup.AnnotateGroup.AnnotateList?.Clear();
                }
     
            }

        }


        /// <summary>
        /// 测量测试
        /// </summary>
        public override USMark HitTest(Point point)
        {
            // The group's hit decides the selection. A USMeasure sets only SelectedMeasure, a
            // USAnnotate only SelectedAnnotate, and a USArrow only SelectedArrow; no hit, or any
            // other kind of mark, clears all three. For example, a hit on an annotation sets
            // SelectedAnnotate to that annotation and the other two to null. The group's result is
            // returned unchanged.
            var mark = TheMarkGroup.HitTest(point);

            var measure = mark as USMeasure;
            if (measure != null)
            {
                SelectedMeasure = measure;

                SelectedAnnotate = null;
                SelectedArrow = null;
                return mark;
            }

            var annotate = mark as USAnnotate;
            if (annotate != null)
            {
                SelectedMeasure = null;
                SelectedArrow = null;

                SelectedAnnotate = annotate;
                return mark;
            }
           
           
                
            var arrow = mark as USArrow;
            if (arrow != null)
            {
              
                SelectedMeasure = null;
                SelectedAnnotate = null;

                SelectedArrow = arrow;
            }
            else
            {
                SelectedMeasure = null;
                SelectedAnnotate = null;
                SelectedArrow = null;
            }
            return mark;

        }

        /// <summary>
        /// Set by Draw and read by Update.
        /// </summary>
        Canvas CurrentMeasureCanvas = null;
        /// <summary>
        /// 绘制画布
        /// </summary>
        public override void Draw(Canvas canvas, object obj = null)
        {
            CurrentMeasureCanvas = canvas;

            TheMarkGroup?.Draw(canvas, obj);
        }


        /// <summary>
        /// 取消选择
        /// </summary>
        public override void Deselect()
        {
            TheMarkGroup.Deselect();
        }


        /// <summary>
        /// 更新
        /// </summary>
        public void Update()
        {
            // Redraws on the last canvas without the extra argument, so the group receives obj as
            // null.
            if (CurrentMeasureCanvas != null)
            {
                TheMarkGroup?.Draw(CurrentMeasureCanvas);
            }
        }



        /// <summary>
        /// Static events reach listeners of every instance and carry the measure; the Normal event
        /// always carries null.
        /// </summary>
        public static event Action<USMeasure> StaticCreatingCursorHandler;

        public static event Action<USMeasure> StaticNormalMeasureCursorHandler;

        USMeasure _creatingMeasure = null;

        /// <summary>
        /// Every set raises one pair of events, even when the value does not change: a non-null
        /// value raises the creating events, and null raises the normal events.
        /// </summary>
        public USMeasure CreatingMeasure
        {
            get => _creatingMeasure;
            set
            {
                _creatingMeasure = value;

                if (_creatingMeasure != null)
                {
                    CreatingCursorHandler?.Invoke();

                    StaticCreatingCursorHandler?.Invoke(_creatingMeasure);
                }
                else
                {
                    NormalMeasureCursorHandler?.Invoke();

                    StaticNormalMeasureCursorHandler?.Invoke(_creatingMeasure);
                }
            }
        }

        public event Action CreatingCursorHandler;

        public event Action NormalMeasureCursorHandler;

        public USMeasure SelectedMeasure { get; set; }

        /// <summary>
        /// Taken only from SelectedMeasure; this is null when no measure is selected.
        /// </summary>
        public Anchor SelectedAnchor
        {
            get
            {
                if (SelectedMeasure != null)
                {
                    return SelectedMeasure.SelectedAnchor;
                }
                return null;
            }
        }


        public static event Action<USAnnotate> StaticCreatingAnnotateCursorHandler;

        public static event Action<USAnnotate> StaticNormalAnnotateCursorHandler;

        USAnnotate _creatingAnnotate = null;
        /// <summary>
        /// Follows the same event pattern as CreatingMeasure, using the annotation events.
        /// </summary>
        public USAnnotate CreatingAnnotate
        {
            get => _creatingAnnotate;
            set
            {
                _creatingAnnotate = value;


                if (_creatingAnnotate != null)
                {
                    CreatingAnnotateCursorHandler?.Invoke();

                    StaticCreatingAnnotateCursorHandler?.Invoke(_creatingAnnotate);
                }
                else
                {
                    NormalAnnotateCursorHandler?.Invoke();
                    StaticNormalAnnotateCursorHandler?.Invoke(_creatingAnnotate);

                }
            }
        }

        public event Action CreatingAnnotateCursorHandler;

        public event Action NormalAnnotateCursorHandler;


        public USAnnotate SelectedAnnotate { get; set; }


        /// <summary>
        /// Set by HitTest together with SelectedMeasure and SelectedAnnotate, so at most one of the
        /// three is non-null after a hit test.
        /// </summary>
        public USArrow SelectedArrow { get; set; }

        /// <summary>
        /// The arrow whose anchor the next click on the image places; null when none is waiting.
        /// </summary>
        public USArrow CreatingArrow { get; set; }
     }

}
