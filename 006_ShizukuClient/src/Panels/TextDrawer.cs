/*
 * Draws a string right-aligned and vertically centred inside a fixed rectangle on a given
 * Graphics, first filling the background and outlining the border when a brush or pen for them is
 * set. Each instance keeps its own Graphics, font, brushes and pen, while all instances share one
 * StringFormat.
 */
using System.Drawing;

namespace ShizukuClient.Panels
{
    /// <summary>
    /// 指定された色・大きさで文字列を表示します。
    /// </summary>
    public class TextDrawer
    {
        private Graphics targetGr;
        public Rectangle DrawRange { get; private set; }
        private Font font;
        private Brush textBrush;
        private Brush bgBrush;
        private Pen borderPen;
        /// <summary>
        /// Set once in the static constructor: Far puts text at the right edge of DrawRange, Center
        /// at its vertical middle.
        /// </summary>
        private static StringFormat sFormat;



        /// <summary>
        /// TextDrawerを生成します。
        /// </summary>
        /// <param name="gr">描画するGraphics</param>
        /// <param name="drawRange">描画範囲</param>
        /// <param name="font">使用するフォント</param>
        /// <param name="textBrush">文字列を描画するときに使うBrush</param>
        /// <param name="bgBrush">背景を描画するときに使うBrush。nullの場合、背景は塗りつぶされません。</param>
        /// <param name="borderPen">境界線を描画するときに使うPen。nullの場合、境界線は描かれません。</param>
        public TextDrawer(Graphics gr, Rectangle drawRange, Font font, Brush textBrush, Brush bgBrush, Pen borderPen)
        {
            targetGr = gr;
            DrawRange = drawRange;
            this.font = font;
            this.textBrush = textBrush;
            this.bgBrush = bgBrush;
            this.borderPen = borderPen;
        }

        /// <summary>
        /// TextDrawerの初期化を実行します。
        /// </summary>
        static TextDrawer()
        {
            sFormat = new StringFormat();
            sFormat.Alignment = StringAlignment.Far;
            sFormat.LineAlignment = StringAlignment.Center;
        }

        /// <summary>
        /// 指定された文字列を表示します。
        /// </summary>
        /// <param name="text">表示する文字列</param>
        public void DrawString(string text)
        {
            // Background, then border, then text, so the text lies on top; a null or empty text
            // still draws background and border.
            if (bgBrush != null)
                targetGr.FillRectangle(bgBrush, DrawRange);

            if (borderPen != null)
                targetGr.DrawRectangle(borderPen, DrawRange);

            if (text != null && text != "" && textBrush != null)
                targetGr.DrawString(text, font, textBrush, DrawRange, sFormat);

        }

        /// <summary>
        /// 指定された背景の色で、指定された文字を表示します。
        /// </summary>
        /// <param name="text">表示する文字列</param>
        /// <param name="bgBrush">背景を塗りつぶすBrush</param>
        public void DrawString(string text, Brush bgBrush)
        {
            // The new brush replaces the stored one, so later calls to DrawString(text) keep using
            // it, and null turns the fill off.
            this.bgBrush = bgBrush;
            DrawString(text);
        }
    }
}
