/*
 * Prints or exports the current 3D model view. Init stores its arguments in static fields and
 * builds three black, round-capped pens. In vectorized mode it then hands a hidden-line printer to
 * ViewportManager.StartWork; otherwise it calls Process at once. Process either asks for a file
 * and saves a bitmap rendered from the model, or shows a print preview of the shared
 * _printDocument. The PrintPage handler of that document lays out the view frame and a title
 * inside the page margins. In raster mode the view is a bitmap rendered at four times the frame
 * size; in vectorized mode Render only sets the target rectangle, and the hidden-line object
 * prints into it. All state is static, so Init must run before Process and before any page is
 * printed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using devDept.Eyeshot;
using devDept.Geometry;

using Common;
using UnfoldSettings;
using UnfoldFileFormat;

namespace ZenriVo
{
    [Serializable]
    public static class PrintLayout
    {
        // MODE VECTORIEL ou WIREFRAME
        static Boolean _bVectorizedMode;

        /// <summary>
        /// Drawn centred in the strip that Render keeps free below the view on every printed page.
        /// </summary>
        static String _sTitle;

        // BORDURE D4AFFICHAGE DE LA VUE
        static Boolean _bDisplay3DBorder;

        // CREATION DU FICHIER
        static Boolean _bFileExport;

        /// <summary>
        /// Rendered to a bitmap in raster and file-export modes, handed to the hidden-line settings
        /// in vectorized mode, and refreshed after each raster page.
        /// </summary>
        static Model _viewportLayout;
        /// <summary>
        /// Supplies the default file name, without directory or extension, in the bitmap export
        /// dialog.
        /// </summary>
        static ViewportFileName _viewportFileName;

        /// <summary>
        /// Pixel size passed to RenderToBitmap on export; it does not depend on the page size.
        /// </summary>
        static Size _bitmapSize;  // Use in file export mode only

        /// <summary>
        /// The first family in FontFamily.Families, so the title font depends on the fonts
        /// installed on the machine.
        /// </summary>
        static FontFamily _fFamily;

        /// <summary>
        /// Created only when Init runs in vectorized mode; the page handler uses it only in that
        /// mode.
        /// </summary>
        static VectorizedViewPrint _hdlView1;

        /// <summary>
        /// The three pens go to HiddenLinesViewSettings: silhouettes are 3 units wide, outer and
        /// inner edges 1 unit.
        /// </summary>
        static Pen _PenEdge;
        static Pen _PenSilho;
        static Pen _PenWire;

        /// <summary>
        /// Does nothing when viewportLayout is null, so the settings from an earlier call stay in
        /// effect.
        /// </summary>
        public static void Init(Model viewportLayout, Boolean bVectorizedMode, String sTitle, Boolean bDisplay3DBorder, Boolean bFileExport, ViewportFileName viewportFileName, Size bitmapSize)
        {
            // viewport 1 : original 3D display
            if (viewportLayout != null)
            {
                // Removing the handler before adding it keeps exactly one subscription across
                // repeated Init calls; removing a handler that is not attached has no effect.
                _printDocument.PrintPage -= new PrintPageEventHandler(printDocument1_PrintPage);
                _printDocument.PrintPage += new PrintPageEventHandler(printDocument1_PrintPage);

                _viewportLayout = viewportLayout;
                _bVectorizedMode = bVectorizedMode;
                _sTitle = sTitle;
                _bDisplay3DBorder = bDisplay3DBorder;
                _bFileExport = bFileExport;
                _fFamily = FontFamily.Families[0];
                _viewportFileName = viewportFileName;
                _bitmapSize = bitmapSize;

                #region Desing de la vue sur la feille A4

                // Silho :
                _PenSilho = new Pen(Color.Black, (Single)3);

                // Aretes Externe :
                _PenEdge = new Pen(Color.Black, (Single)1);

                // Aretes interne :
                _PenWire = new Pen(Color.Black, (Single) 1);

                // Round start, end and dash caps on all three pens.
                _PenEdge.SetLineCap(LineCap.Round, LineCap.Round, DashCap.Round);
                _PenSilho.SetLineCap(LineCap.Round, LineCap.Round, DashCap.Round);
                _PenWire.SetLineCap(LineCap.Round, LineCap.Round, DashCap.Round);
                #endregion

                if (_bVectorizedMode)
                {
                    // The settings take the model's first viewport, the model itself and the three
                    // pens.
                    _hdlView1 = new VectorizedViewPrint(new HiddenLinesViewSettings(_viewportLayout.Viewports[0], _viewportLayout, 0.1, true, _PenSilho, _PenEdge, _PenWire, false));
                    // This branch does not call Process; the hidden-line work is started through
                    // ViewportManager instead.
                    ViewportManager.StartWork(_viewportLayout, _hdlView1);
                }
                else
                {
                    Process();
                }
            }
        }

        public static void Process()
        {
            if (_bFileExport)
            {
                OpenBitmapExportFileDialog();
            }
            else
            {
                // The preview raises the document's PrintPage events when it renders, and that
                // runs printDocument1_PrintPage.
                PrintPreviewDialog printPrvDlg = new PrintPreviewDialog() { Document = _printDocument };

                // With OriginAtMargins set, the Graphics origin sits at the top-left margin, which
                // is why Render resets X and Y to 0.
                _printDocument.OriginAtMargins = true;  // coordonates translated to the truc margin

                try
                {
                    // Only for this exact printer name is the document named after the imported 3D
                    // file and the preview's print button replaced by a PDF save button.
                    if (_printDocument.PrinterSettings.PrinterName == "Microsoft Print to PDF")
                    {
                        String sShortFileName = ViewportManager._viewportImport3D_FileName.GetFilenameWithoutDirectoryAndExtension();
                        String sInitialDirectory = ViewportManager._viewportImport3D_FileName.GetDirectory();
                        _printDocument.DocumentName = sShortFileName + ".pdf";

                        changePrintPreviewDialogButton(printPrvDlg, sInitialDirectory, sShortFileName);
                    }
                    // Modal; any exception raised while the preview is set up or shown appears in
                    // a message box.
                    printPrvDlg.ShowDialog(); // Show the PDF Previw
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message);
                }
            }
        }

        /// <summary>
        /// Render first draws the frame and title and, in vectorized mode, sets PrintRect; then the
        /// hidden-line object prints its lines into that rectangle on the same Graphics.
        /// </summary>
        public static void printDocument1_PrintPage(System.Object sender, PrintPageEventArgs e)
        {
            RectangleF printable = e.MarginBounds;
            Render(printable, e.Graphics);

            if (_bVectorizedMode)
            {
                _hdlView1.Print(e);
            }
        }

        /// <summary>
        /// Example: margin bounds of 700×1000 with a title 30 high give a view area of 700×970 from
        /// y=0, and the title is drawn at y=970, centred across 700.
        /// </summary>
        private static void Render(RectangleF printable, Graphics graphics)
        {
            // Printable regions are absolute on the printable area based on the margins.
            // Convert to a relative location.
            printable.X = 0;
            printable.Y = 0;

            Int32 firstLineY = 0; // title
            Single startBoxVertical = printable.Top; // First Ordinate of 3D Viewport

            Font drawFont = new Font(_fFamily, 20, FontStyle.Bold);
            SizeF size = graphics.MeasureString(_sTitle, drawFont);
            Int32 marginFromBorder = 5;

            // Reserves the height of the title at the bottom, so the view and the title never
            // overlap.
            printable.Height -= size.Height;

            if (_bVectorizedMode)
            {
                PrintPageVector(graphics, ref startBoxVertical, printable, marginFromBorder);
            }
            else
            {
                PrintPageRaster(graphics, ref startBoxVertical, printable, marginFromBorder);
            }

            // Drawn last, at the y that the view routine advanced past the view height.
            graphics.DrawString(_sTitle, drawFont, Brushes.Black, printable.Left + (printable.Width / 2) - (size.Width / 2), startBoxVertical + firstLineY);
        }

        /// <summary>
        /// Example: with the border on and a 700×970 area, the frame is 680×970 and the bitmap is
        /// 2720×3880. That bitmap is then scaled back down to fit the frame.
        /// </summary>
        private static void PrintPageRaster(Graphics graphics, ref Single nextY, RectangleF printable, Int32 marginFromBorder)
        {
            Single height = printable.Height;
            // The frame reaches 5 units past the view on the right, and its shadow 10 more, so
            // narrowing by 20 keeps both inside the printable width.
            Single width = _bDisplay3DBorder ? printable.Width - 20: printable.Width;

            var viewRect = new RectangleF(printable.Left, nextY, width, height);

            Bitmap img = ((devDept.Eyeshot.Environment)_viewportLayout).RenderToBitmap(new Size((Int32)viewRect.Width * 4, (Int32)viewRect.Height * 4));

            Size printSize;
            ScaleImageSizeToPrintRect(viewRect, img.Size, out printSize);

            if (_bDisplay3DBorder)
            {
                DrawViewFrame(graphics, "First View", viewRect, marginFromBorder);
            }

            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            // Centres the scaled image inside the view rectangle on both axes.
            graphics.DrawImage(img, (Int32)(viewRect.Left + (viewRect.Width - printSize.Width) / 2), (Int32)(viewRect.Top + (viewRect.Height - printSize.Height) / 2), printSize.Width, printSize.Height);
            img.Dispose();

            // Advances the caller's y past the view so the title goes below it.
            nextY = nextY + height;

            _viewportLayout.Refresh();
        }

        /// <summary>
        /// Draws no geometry. It only sets the rectangle that _hdlView1.Print fills later in the
        /// same PrintPage call, and draws the optional frame underneath.
        /// </summary>
        private static void PrintPageVector(Graphics graphics, ref Single nextY, RectangleF printable, Int32 marginFromBorder)
        {
            Single height = printable.Height;
            Single width = _bDisplay3DBorder ? printable.Width - 20: printable.Width;

            _hdlView1.PrintRect = new RectangleF(printable.Left, nextY, width, height);
            if (_bDisplay3DBorder)
            {
                DrawViewFrame(graphics, "First View", _hdlView1.PrintRect, marginFromBorder);
            }
            nextY = nextY + height;
        }

        /// <summary>
        /// Fits the width first and shrinks further only if the height then overflows, so the
        /// aspect ratio is kept. Example: a 1000×2000 image in a 680×970 rectangle gives 680×1360,
        /// then a factor of 970/1360, which ends near 485×970 after truncation.
        /// </summary>
        private static void ScaleImageSizeToPrintRect(RectangleF printRect, Size imageSize, out Size scaledSize)
        {
            Double scaleWidth = (Double)printRect.Width / (Double)imageSize.Width;
            Double width, height;

            width = (Double)imageSize.Width * scaleWidth;
            height = (Double)imageSize.Height * scaleWidth;

            if (height > printRect.Height)
            {
                Double scaleHeight = (Double)printRect.Height / height;
                width *= scaleHeight;
                height *= scaleHeight;
            }

            scaledSize = new Size((Int32)width, (Int32)height);
        }

        /// <summary>
        /// Grows the rectangle by the margin on every side, paints a light-gray shadow offset by
        /// 10, then a white body and a gray outline. This is painted before the view content, so
        /// the content lies on top.
        /// </summary>
        private static void DrawViewFrame(Graphics graphics, String title, RectangleF printRect, Int32 marginFromBorder)
        {
            Font infoFont = new Font(_fFamily, 1);
            Rectangle rect = new Rectangle((Int32)(printRect.X - marginFromBorder), (Int32)(printRect.Y - marginFromBorder), (Int32)(printRect.Width + (2 * marginFromBorder)), (Int32)(printRect.Height + (2 * marginFromBorder)));

            // shadow
            graphics.FillRectangle(Brushes.LightGray, rect.Left + 10, rect.Top + 10, rect.Width, rect.Height);

            // body
            graphics.FillRectangle(Brushes.White, rect);

            // draw view external frame
            Pen thinGrayPen = new Pen(Color.Gray, 1);
            graphics.DrawRectangle(thinGrayPen, rect);
        }

        private static void OpenBitmapExportFileDialog()
        {
            String selectedFile = null;

            SaveFileDialog dialog = new SaveFileDialog();
            Int32 iFilterIndex = 0;
            // If the stored value fails to parse, the index stays 0.
            Int32.TryParse(RegistryManager.RegistryMgr.GetParameter("BitmapExportFilterIndex", "1"), System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out iFilterIndex);

            dialog.FilterIndex = iFilterIndex;
            dialog.Filter = "PNG Files (*.png)|*.png|JPEG Files (*.jpg);*.jpeg|*.jpg;*.jpeg|BMP Files (*.bmp)|*.bmp";
            dialog.FileName = _viewportFileName.GetFilenameWithoutDirectoryAndExtension();
            String sInitialDirectory = RegistryManager.RegistryMgr.GetParameter("LastBitmapExportFilePath", "");
            dialog.InitialDirectory = sInitialDirectory;

            DialogResult result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                selectedFile = dialog.FileName;
                // Rendered only after the user confirms, at _bitmapSize rather than at page size.
                Bitmap img = ((devDept.Eyeshot.Environment)_viewportLayout).RenderToBitmap(_bitmapSize);
                String sExt = (Path.GetExtension(selectedFile) ?? "").ToLowerInvariant();
                // The format follows the chosen extension, not the filter index; any other
                // extension is saved as PNG. Example: "part.JPEG" becomes ".jpeg", which selects
                // JPEG.
                ImageFormat format = (sExt == ".jpg" || sExt == ".jpeg") ? ImageFormat.Jpeg : (sExt == ".bmp" ? ImageFormat.Bmp : ImageFormat.Png);
                img.Save(selectedFile, format);

                // Saves the filter index and the folder so the next export opens with them; a
                // cancelled dialog saves nothing.
                RegistryManager.RegistryMgr.SaveParameter("BitmapExportFilterIndex", dialog.FilterIndex.ToString());
                RegistryManager.RegistryMgr.SaveParameter("LastBitmapExportFilePath", Path.GetDirectoryName(selectedFile) ?? dialog.InitialDirectory);
            }
        }

        // Change relative control under .NET4 rather than .NET 3.5
        private static void changePrintPreviewDialogButton(PrintPreviewDialog printPrvDlg, String sInitialDirectory, String sShortFileName)
        {
            //  +++ Under .NET4 put a new save button for pdf export and avoid print dialog box appearance
            Control.ControlCollection controlCollection = printPrvDlg.Controls;

            // Looks up the preview's internal tool strip and print button by name; if either name
            // is not found, the dialog stays unchanged.
            foreach (Control control in controlCollection)
            {
                if (control.Name == "toolStrip1")
                {
                    ToolStrip toolStrip = (ToolStrip)control;

                    foreach (ToolStripItem toolStripItem in toolStrip.Items)
                    {
                        if (toolStripItem.Name == "printToolStripButton")
                        {
                            String text = "";
                            Image img = toolStripItem.Image;

                            // Empty text, so the new button shows only the original print icon.
                            ToolStripButton newToolStripButton = new ToolStripButton(text, img,
                                (sender, args) =>
                                {
                                    // Display a saveFileDialog
                                    SaveFileDialog saveFileDialog = new SaveFileDialog();

                                    saveFileDialog.Title = "Save Print Output As";
                                    saveFileDialog.InitialDirectory = sInitialDirectory;
                                    saveFileDialog.FileName = sShortFileName;
                                    saveFileDialog.Filter = "PDF File(*.pdf)|*.pdf";


                                    if (saveFileDialog.ShowDialog(printPrvDlg) == System.Windows.Forms.DialogResult.OK)
                                    {
                                        // Both printer settings must be set before the stored
                                        // original button is clicked, so the job is written to the
                                        // chosen PDF path.
                                        printPrvDlg.Document.PrinterSettings.PrintFileName = saveFileDialog.FileName;
                                        printPrvDlg.Document.PrinterSettings.PrintToFile = true;
                                        ((ToolStripButton)((ToolStripButton)sender).Tag).PerformClick();
                                    }
                                }, toolStripItem.Name);
                            // The new button keeps the original tooltip and name, and holds the
                            // original button in Tag for the click handler.
                            newToolStripButton.ToolTipText = toolStripItem.ToolTipText;
                            newToolStripButton.Tag = toolStripItem;
                            toolStrip.Items.Remove(toolStripItem);
                            toolStrip.Items.Insert(0, newToolStripButton);
                            // Returning right after the collection is changed stops the
                            // enumeration of the items that were just modified.
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A single document shared by every call; Init attaches the page handler to it, and its
        /// printer settings carry over between previews.
        /// </summary>
        public static PrintDocument _printDocument = new PrintDocument();
    }

    /// <summary>
    /// A thin subclass of HiddenLinesViewOnPaper that passes the settings to its base and gives
    /// WorkCompleted an empty body.
    /// </summary>
    internal class VectorizedViewPrint : HiddenLinesViewOnPaper { public VectorizedViewPrint(HiddenLinesViewSettings data) : base(data) { } protected override void WorkCompleted(devDept.Eyeshot.Environment viewportLayout) { } }
}
