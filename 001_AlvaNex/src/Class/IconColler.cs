/*
 * Recolors a vector icon. Make clones the DrawingImage and, when its root drawing is exactly a
 * DrawingGroup, walks every nested group and sets each GeometryDrawing's pen and fill brushes to
 * the given brush, leaving the original icon untouched.
 */
using System.Windows.Media;

namespace AlvaNex.Class {
    static class IconColler {
        public static DrawingImage Make(DrawingImage icon, Brush brush) {
            DrawingImage img = icon.Clone();

            if( img.Drawing.GetType().Equals( typeof( DrawingGroup ))) {
                ChangeDrawingGroup(img.Drawing as DrawingGroup, brush);
            }
            return img;
        }

        static void ChangeDrawingGroup(DrawingGroup drawingGroup, Brush brush) {
            foreach(var itemDrawing in drawingGroup.Children) {
                if(itemDrawing.GetType().Equals(typeof(DrawingGroup))) {
                    ChangeDrawingGroup(itemDrawing as DrawingGroup, brush);

                }else
                if (itemDrawing.GetType().Equals(typeof(GeometryDrawing))) {
                    var geometry = itemDrawing as GeometryDrawing;
                    // Only brushes that are already present are replaced, so an outline-only shape
                    // does not gain a fill.
                    if (geometry.Pen?.Brush != null) geometry.Pen.Brush = brush;
                    if (geometry.Brush != null) geometry.Brush = brush;
                }
            }
        }
    }
}
