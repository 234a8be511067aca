// Stand-in for the scanning server (SpaceObServer): the chart images of the OLE object, drawn with System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SpaceObServer
{
    public partial class Application
    {
        static readonly Color[] sColors = { Color.SteelBlue, Color.Orange, Color.SeaGreen, Color.IndianRed, Color.MediumPurple, Color.Goldenrod, Color.Teal, Color.Gray };

        public void ChartExportEx(string pFile, string pChartType, int pWidth, int pHeight)
        {
            string lFile = pFile.Replace('\\', '/');
            Node lRoot = CurrentRoot();
            Directory.CreateDirectory(Path.GetDirectoryName(lFile));
            using (var lBitmap = new Bitmap(Math.Max(1, pWidth), Math.Max(1, pHeight)))
            using (Graphics lGraphics = Graphics.FromImage(lBitmap))
            using (var lFont = new Font(FontFamily.GenericSansSerif, 9f))
            {
                lGraphics.Clear(Color.White);
                var lArea = new Rectangle(10, 10, pWidth - 20, pHeight - 20);
                switch (pChartType)
                {
                    case "piechart": DrawPie(lGraphics, lFont, lArea, Slices(lRoot)); break;
                    case "treemap": DrawTreemap(lGraphics, lFont, lArea, Slices(lRoot)); break;
                    case "ageoffileschart": DrawBars(lGraphics, lFont, lArea, Ages(lRoot)); break;
                    case "historychart": DrawBars(lGraphics, lFont, lArea, History(lRoot)); break;
                    default: throw Fail(cErrorInvalidParameter, "Unknown chart type " + pChartType + ".");
                }
                lBitmap.Save(lFile, FormatOf(lFile));
            }
            Log("ChartExportEx " + pChartType + " " + lFile);
        }

        static ImageFormat FormatOf(string pFile)
        {
            switch (Path.GetExtension(pFile).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg": return ImageFormat.Jpeg;
                case ".gif": return ImageFormat.Gif;
                case ".bmp": return ImageFormat.Bmp;
                default: return ImageFormat.Png;
            }
        }

        /// <summary>The children of the current root by size: the seven largest and the rest together.</summary>
        List<KeyValuePair<string, double>> Slices(Node pRoot)
        {
            List<Node> lChildren = pRoot.IsFolder ? SortedChildren(pRoot).OrderByDescending(c => Aggregate(c).Size).ToList() : new List<Node> { pRoot };
            var lSlices = lChildren.Take(7).Select(c => new KeyValuePair<string, double>(c.Name + " (" + FormatSize(Aggregate(c).Size) + ")", Aggregate(c).Size)).ToList();
            long lRest = lChildren.Skip(7).Sum(c => Aggregate(c).Size);
            if (lRest > 0)
                lSlices.Add(new KeyValuePair<string, double>("Others (" + FormatSize(lRest) + ")", lRest));
            return lSlices;
        }

        /// <summary>Bytes of the visible files by the age of their last change.</summary>
        List<KeyValuePair<string, double>> Ages(Node pRoot)
        {
            int[] lDays = { 1, 7, 30, 365, 730, int.MaxValue };
            string[] lNames = { "< 1 day", "< 1 week", "< 1 month", "< 1 year", "< 2 years", "older" };
            double[] lSizes = new double[lDays.Length];
            foreach (Node lFile in pRoot.Files().Where(FileVisible))
            {
                double lAge = (DateTime.Now - lFile.LastChange).TotalDays;
                lSizes[Array.FindIndex(lDays, d => lAge < d)] += lFile.Size;
            }
            return lNames.Select((n, i) => new KeyValuePair<string, double>(n, lSizes[i])).ToList();
        }

        /// <summary>The root's history points between HistoryIntervalBegin and HistoryIntervalEnd (yyyy-MM-dd, empty = open).</summary>
        List<KeyValuePair<string, double>> History(Node pRoot)
        {
            Root lRoot = ScanStore.RootOf(pRoot);
            DateTime lBegin, lEnd;
            if (!DateTime.TryParseExact(HistoryIntervalBegin, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out lBegin))
                lBegin = DateTime.MinValue;
            if (!DateTime.TryParseExact(HistoryIntervalEnd, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out lEnd))
                lEnd = DateTime.MaxValue.AddDays(-1);
            return lRoot.History.Where(h => h.Time >= lBegin && h.Time < lEnd.AddDays(1))
                .Select(h => new KeyValuePair<string, double>(h.Time.ToString("g", Culture), h.Size)).ToList();
        }

        static void DrawPie(Graphics pGraphics, Font pFont, Rectangle pArea, List<KeyValuePair<string, double>> pSlices)
        {
            double lTotal = pSlices.Sum(s => s.Value);
            int lDiameter = Math.Min(pArea.Height, pArea.Width / 2);
            float lAngle = 0;
            for (int i = 0; i < pSlices.Count; i++)
            {
                float lSweep = lTotal == 0 ? 0 : (float)(360 * pSlices[i].Value / lTotal);
                using (var lBrush = new SolidBrush(sColors[i % sColors.Length]))
                {
                    pGraphics.FillPie(lBrush, pArea.X, pArea.Y, lDiameter, lDiameter, lAngle, lSweep);
                    pGraphics.FillRectangle(lBrush, pArea.X + lDiameter + 10, pArea.Y + i * 16, 10, 10);
                }
                pGraphics.DrawString(pSlices[i].Key, pFont, Brushes.Black, pArea.X + lDiameter + 24, pArea.Y + i * 16 - 2);
                lAngle += lSweep;
            }
            if (pSlices.Count == 0 || lTotal == 0)
                pGraphics.DrawString("No data", pFont, Brushes.Black, pArea.X, pArea.Y);
        }

        static void DrawTreemap(Graphics pGraphics, Font pFont, Rectangle pArea, List<KeyValuePair<string, double>> pSlices)
        {
            // Slice and dice: each rectangle takes its share of the remaining side, alternating direction.
            RectangleF lRest = pArea;
            double lRemaining = pSlices.Sum(s => s.Value);
            for (int i = 0; i < pSlices.Count && lRemaining > 0; i++)
            {
                float lShare = (float)(pSlices[i].Value / lRemaining);
                RectangleF lCell = i % 2 == 0
                    ? new RectangleF(lRest.X, lRest.Y, lRest.Width * lShare, lRest.Height)
                    : new RectangleF(lRest.X, lRest.Y, lRest.Width, lRest.Height * lShare);
                lRest = i % 2 == 0
                    ? new RectangleF(lRest.X + lCell.Width, lRest.Y, lRest.Width - lCell.Width, lRest.Height)
                    : new RectangleF(lRest.X, lRest.Y + lCell.Height, lRest.Width, lRest.Height - lCell.Height);
                using (var lBrush = new SolidBrush(sColors[i % sColors.Length]))
                    pGraphics.FillRectangle(lBrush, lCell);
                pGraphics.DrawRectangle(Pens.White, lCell.X, lCell.Y, lCell.Width, lCell.Height);
                pGraphics.DrawString(pSlices[i].Key, pFont, Brushes.White, lCell);
                lRemaining -= pSlices[i].Value;
            }
        }

        static void DrawBars(Graphics pGraphics, Font pFont, Rectangle pArea, List<KeyValuePair<string, double>> pBars)
        {
            double lMax = pBars.Count == 0 ? 0 : pBars.Max(b => b.Value);
            float lWidth = pBars.Count == 0 ? 0 : (float)pArea.Width / pBars.Count;
            pGraphics.DrawLine(Pens.Black, pArea.Left, pArea.Bottom - 20, pArea.Right, pArea.Bottom - 20);
            for (int i = 0; i < pBars.Count; i++)
            {
                float lHeight = lMax == 0 ? 0 : (float)((pArea.Height - 40) * pBars[i].Value / lMax);
                using (var lBrush = new SolidBrush(sColors[i % sColors.Length]))
                    pGraphics.FillRectangle(lBrush, pArea.X + i * lWidth + 4, pArea.Bottom - 20 - lHeight, Math.Max(1, lWidth - 8), lHeight);
                pGraphics.DrawString(pBars[i].Key, pFont, Brushes.Black, new RectangleF(pArea.X + i * lWidth, pArea.Bottom - 18, lWidth, 18));
            }
            if (pBars.Count == 0)
                pGraphics.DrawString("No data", pFont, Brushes.Black, pArea.X, pArea.Y);
        }
    }
}
