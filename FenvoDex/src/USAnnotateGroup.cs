/*
 * Keeps a list of annotations and is itself an annotation, so it can stand where a single one is
 * expected. It passes Draw, Clear, Deselect and hit tests on to each member. The list is created
 * on the first add and accepts only USAnnotate marks, up to a count limit. In hit testing the
 * first member that is hit wins, and every later member is forced to miss, so this pass leaves at
 * most one member focused.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FenvoDex
{
    public class USAnnotateGroup : USAnnotate
    {
        public List<USAnnotate> AnnotateList { get; set; }

        public void AddAnnotate(USMark annotate)
        {
            if (AnnotateList == null) {
                AnnotateList = new List<USAnnotate>();
            }

            // The limit is checked before adding, so with 50 entries one more is accepted and the
            // list stops at 51.
            if (AnnotateList.Count > 50) {
                return;
            }

            if (annotate != null) {
                // Marks of any other type are ignored without notice.
                USAnnotate anno = annotate as USAnnotate;
                if (anno != null) {
                    AnnotateList.Add(anno);
                }
            }
        }

        public void RemoveAnnotate(USMark annotate, Canvas canvas)
        {
            if (annotate == null) {
                return;
            }
            if (AnnotateList == null) {
                return;
            }
            if (annotate is USAnnotate) {
                // Matches by reference, removes only the first match and clears that member's text
                // box from the canvas.
                for (int index = 0; index < AnnotateList.Count; index++) {
                    USAnnotate annotation = AnnotateList[index];
                    if (annotation == annotate) {
                        AnnotateList.RemoveAt(index);
                        annotation.Clear(canvas);
                        return;
                    }
                }
            }
        }

        public override void Clear(Canvas canvas)
        {
            if (AnnotateList != null) {
                // Each member's text box is taken off the canvas before the list is emptied.
                foreach (USAnnotate measure in AnnotateList) {
                    measure.Clear(canvas);
                }
                AnnotateList.Clear();
            }
        }

        public int AnnotateCount()
        {
            if (AnnotateList !=null) {
                return AnnotateList.Count;
            }
            return 0;
        }

        public override void Draw(Canvas canvas, object obj = null)
        {
            CurrentMeasureCanvas = canvas;

            if (AnnotateList != null) {
                for (int index = 0; index < AnnotateList.Count; index++) {
                    AnnotateList[index].Draw(canvas);
                }
            }
        }

        public override USMark HitTest(System.Windows.Point point)
        {
            USAnnotate resultAnnotation = null;
            if (AnnotateList != null) {
                for (int index = 0; index < AnnotateList.Count; ++index) {
                    USAnnotate annotation = AnnotateList[index];
                    // Once a hit is found, later members get the point (MaxValue, MaxValue), which
                    // lies outside every box, so they disable themselves.
                    if (resultAnnotation == null) {
                        USAnnotate ann = annotation.HitTest(point) as USAnnotate;
                        if (ann != null) {
                            resultAnnotation = ann;
                        }
                    } else {
                        annotation.HitTest(new System.Windows.Point(double.MaxValue, double.MaxValue));
                    }
                }
            }
            return resultAnnotation;
        }

        public override void Deselect()
        {
            if (AnnotateList != null) {
                for (int index = 0; index < AnnotateList.Count; ++index) {
                    AnnotateList[index].Deselect();
                }
            }
        }

        public override bool IsCreateYet()
        {
            // A null or empty list counts as created; any member without an anchor makes the whole
            // group incomplete.
            if(AnnotateList!=null)
            {
                for(int i=0;i<AnnotateList.Count;++i)
                {
                    if(!AnnotateList[i].IsCreateYet())
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
