/*
 * Renders one text box into a PDF page with PdfSharp: the text is laid out through
 * XTextFormatter.DrawStringAsClip, and then the box's fill is painted over it. DrawStringClipFill
 * picks a usable font, falling back to MiaoBiTi. It then derives horizontal and vertical scale
 * factors from the box's base size and padding, and applies a horizontal ScaleTransform inside a
 * Save/Restore pair. The fill is a solid rectangle, one radial-gradient bitmap per line, or one
 * image-brush bitmap per line. Each bitmap is rasterised with WriteableBitmap, turned into a
 * stream by LoadUtils.GetBase64Image and drawn as an XImage. When ShowTextStroke is set, an
 * outline is drawn first through DrawStringPath.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Shapes;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using XFontStyle = PdfSharp.Drawing.XFontStyleEx;
using ImageTools.IO;
using ImageTools;
using ImageTools.IO.Gif;
namespace ValriLia
{
	public partial class MainPage : UserControl
	{
        /// <summary>
        /// The stroke is drawn before the early return for empty text, so a box whose text is empty
        /// or a single line break still gets its outline but no fill.
        /// </summary>
        private void DrawStringClipFill(TextContainer cb, XGraphics gfx, PdfDocument document)
		{
			if (cb.ShowTextStroke)
			{
				DrawStringPath(cb, gfx, document, SavePathMode.Stroke);
			}
			// font starts as the box's own font and is replaced below when that font is remote,
			// absent or not downloaded.
			CustomerBrush customerBrush = cb.ForeFill;
			FontClass font = cb.FontClass;
			if (cb.FontClass != null)
			{
				if (!cb.FontClass.IsLocal)
				{
					if (cb.FontClass.FontGroup > 1)
					{
						// Font groups above 1 are drawn with a local font of the same group. If
						// there is none, the "MiaoBiTi" font is used.
						FontClass sourceFont = Enumerable.FirstOrDefault<FontClass>(MoldViewModel.Fonts, (FontClass f2) => f2.IsLocal && f2.FontGroup == cb.FontClass.FontGroup && f2.FontFamily != cb.FontClass.ID);
						FontClass resolvedFont = sourceFont ?? Enumerable.FirstOrDefault<FontClass>(MoldViewModel.Fonts, (FontClass f2) => f2.FontName == "MiaoBiTi");
						font = resolvedFont;
					}
					else
					{
						// A remote font with group 1 or lower is looked up again by ID, so the
						// instance used is the one held in MoldViewModel.Fonts.
						font = Enumerable.FirstOrDefault<FontClass>(MoldViewModel.Fonts, (FontClass f2) => f2.ID == cb.FontClass.ID);
					}
				}
			}
			else
			{
				font = Enumerable.FirstOrDefault<FontClass>(MoldViewModel.Fonts, (FontClass f2)=>f2.FontName=="MiaoBiTi");
			}
			// Whatever the branches above chose, a font that is not downloaded is swapped for
			// MiaoBiTi, the last fallback.
			if (!MoldViewModel.IsDownloaded(font))
			{
				font = Enumerable.FirstOrDefault<FontClass>(MoldViewModel.Fonts, (FontClass f2) => f2.FontName == "MiaoBiTi");
			}
			// Line breaks are normalised to \n before ResetText, so the later Split('\n') calls
			// and '\n' counts see one separator per line; tabs become two spaces.
			string text = Helps.ResetText(cb.FixedText.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  "), cb.TextOrientation);
			// A base size that is zero or infinite cannot be divided by below, so the text is
			// measured instead.
			Size size = new Size(cb.baseWidth, cb.baseHeight);
			if (double.IsInfinity(size.Height) || double.IsInfinity(size.Width) || size.Height == 0.0 || size.Width == 0.0)
			{
				size = MeasureString(text, font, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight);
			}
			// The ratios are the share of the box left after padding, and scaleY is that content
			// height over the base height. For example, Height 100 with 10 padding above and below
			// gives 100/120 ≈ 0.83, and a base height of 50 gives scaleY ≈ 1.67.
			double heightRatio = cb.Height / (cb.Height + cb.PaddingTop + cb.PaddingBottom);
			double widthRatio = cb.Width / (cb.Width + cb.PaddingLeft + cb.PaddingRight);
			double scaleX = cb.Width * widthRatio / size.Width;
			double scaleY = cb.Height * heightRatio / size.Height;
			// The font is sized from the vertical scale only; the horizontal difference comes from
			// ScaleTransform(scaleX / scaleY, 1) below.
			double fontSize = FONT_BASE_SIZE * scaleY / fix;
			double aspectRatio = cb.baseWidth / cb.Width / (cb.baseHeight / cb.Height);
			Thickness thickness = new Thickness(Math.Max(40.0 + font.Width, 0.0), Math.Max(10.0 + font.Height, 0.0), 40.0, 10.0);
			double marginTop = thickness.Top * scaleX;
			double marginBottom = thickness.Bottom * scaleX;
			double marginLeft = thickness.Left * scaleX;
			double marginRight = thickness.Right * scaleX;
			// Insets add the font's Width and Height offsets to fixed paddings, clamp at zero and
			// scale into box units; the top inset also adds the font's baseline offset.
			double leftInset = scaleX * Math.Max(40.0 + font.Width, 0.0);
			double rightInset = scaleX * Math.Max(52.0 + font.Width, 0.0);
			double topInset = scaleY * (Math.Max(10.0 + font.Height, 0.0) + font.BaseLineOffset);
			string fontFamily = font.FontFamily;
			XPdfFontOptions fontOptions = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Default);
			if (text == "" || text == "\n")
			{
				return;
			}
			XFontStyle xFontStyle = XFontStyle.Regular;
			// Bold is not requested for families starting with "Source Han"; italic and underline
			// apply to any font.
			if (cb.IsBold && !font.FontFamily.StartsWith("Source Han"))
			{
				xFontStyle |= XFontStyle.Bold;
			}
			if (cb.IsItalic)
			{
				xFontStyle |= XFontStyle.Italic;
			}
			if (cb.IsUnderline)
			{
				xFontStyle |= XFontStyle.Underline;
			}
			XFont xFont = new XFont(fontFamily, fontSize, xFontStyle, fontOptions);
			double top = cb.CanvasTop + topInset + cb.PaddingTop * heightRatio;
			double left = cb.CanvasLeft + leftInset + cb.PaddingLeft * widthRatio;
			// Dividing by the horizontal factor cancels the transform set next. For example,
			// scaleX 2 and scaleY 1 turn left 100 into 50, which the transform maps back to 100.
			left /= scaleX / scaleY;
			// This Save pairs with the single Restore at the end, which every fill branch reaches,
			// including the early break in the image branch.
			gfx.Save();
			gfx.ScaleTransform(scaleX / scaleY, 1.0);
			XTextFormatter xTextFormatter = new XTextFormatter(gfx);
			// Horizontal terms are multiplied by scaleY/scaleX so the width is expressed in the
			// transformed space. Width and height are clamped at zero when padding and insets
			// exceed the box.
			XRect xRect = new XRect(left / fix, top / fix, Math.Max(0.0, (cb.Width * scaleY / scaleX - cb.PaddingLeft * widthRatio * scaleY / scaleX - leftInset * scaleY / scaleX - rightInset * scaleY / scaleX - cb.PaddingRight * widthRatio * scaleY / scaleX) / fix), Math.Max(0.0, (cb.Height - scaleY * Math.Max(10.0 + font.Height, 0.0) - scaleY * 10.0 - cb.PaddingTop * heightRatio - cb.PaddingBottom * heightRatio) / fix));
			// Runs before any fill and inside the saved state, so whatever it leaves on gfx
			// applies to every fill below until Restore.
			xTextFormatter.DrawStringAsClip(text, xFont, xRect, cb.TextAlign, (double)cb.CharacterSpacing, cb.LineHeight);
			double textLeft = cb.CanvasLeft / fix + (marginLeft / fix / aspectRatio + xRect.X / aspectRatio) * widthRatio;
			bool hasEdgeSpaces = false;
            if (cb.IsItalic)
            {
                hasEdgeSpaces = true;
            }
            else
            {
                string[] lines = text.Split(new char[] { '\n' });
                foreach (string line in lines)
                {
                    if (line.StartsWith(" ") || line.EndsWith(" ") || line.StartsWith("　") || line.EndsWith("　"))
                    {
                        hasEdgeSpaces = true;
                        break;
                    }
                }
            }
			if (cb.CharacterSpacing == 0 && text.Contains("\n") && !hasEdgeSpaces)
			{
				if (cb.TextAlign == TextAlignment.Center)
				{
					textLeft += (cb.Width / 2.0 - marginLeft * widthRatio / aspectRatio - (marginRight - marginLeft) * widthRatio / 2.0 / aspectRatio) / fix;
				}
				else if (cb.TextAlign == TextAlignment.Right)
				{
					textLeft += ((0.0 - marginLeft * widthRatio - marginRight * widthRatio) / aspectRatio + cb.Width) / fix;
				}
			}
			// For the fills, top is recomputed in page units (divided by fix) from half of the
			// font-adjusted top margin plus the 10-unit bottom margin, not the full inset used for
			// the text rectangle.
			top = (cb.CanvasTop + scaleY * (Math.Max(10.0 + font.Height, 0.0) + 10.0) * 0.5 + cb.PaddingTop * heightRatio) / fix;
				switch (customerBrush.TypeBrush)
				{
				case TypeBrush.SolidBrush:
					// The rectangle starts 100 units left of and above xRect.X and top, but its
					// width and height grow by the same 100, so its right and bottom edges stay
					// where they were.
					gfx.DrawRectangle(new XSolidBrush(customerBrush.SolidColor.ToXColor(1.0)), new Rect(xRect.X - 100.0, top - 100.0, xRect.Width + 100.0, xRect.Height + 100.0));
					break;
				case TypeBrush.RadialGradientBrush:
				{
					// lineCount counts breaks, so there are lineCount + 1 lines and the loop below
					// runs up to lineCount inclusive. bandHeight is the box height less half the
					// top inset, one lineStep per break and both margins, plus 10, in page units.
					int lineCount = Enumerable.Count<char>(text, (char c) => c == '\n');
					double lineStep = cb.FontSize * cb.LineHeight / FONT_BASE_SIZE;
					double bandHeight = (cb.Height - scaleY * Math.Max(10.0 + font.Height, 0.0) * 0.5 - lineStep * (double)lineCount - marginTop - marginBottom + 10.0) / fix;
					string[] gradientLines = text.Split(new char[] { '\n' });
					Point startPoint = cb.ForeFill.GradientStopValues.StartPoint;
					Point endPoint = cb.ForeFill.GradientStopValues.EndPoint;
					Point center = cb.ForeFill.GradientStopValues.Center;
					Point radius = new Point(cb.ForeFill.GradientStopValues.RadiusX, cb.ForeFill.GradientStopValues.RadiusY);
					ObservableCollection<MyStop> gradientStops = customerBrush.GradientStopValues.GradientStops;
					Func<MyStop, bool> predicate;
                    predicate = (MyStop s) => s.ColorIndex == 0;
					Enumerable.All<MyStop>(gradientStops, predicate);
					// One brush is built from the stored gradient geometry and shared by every
					// line's rectangle.
					Brush brush = customerBrush.GradientStopValues.OffsetGradientBrush(startPoint, endPoint, center, radius);
					// The whole text is measured at FONT_BASE_SIZE, giving the reference width for
					// right and centre offsets.
					Size textSize = MeasureString1(text, font, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
					for (int lineIndex = 0; lineIndex <= lineCount; lineIndex++)
					{
						string lineText = gradientLines[lineIndex];
						// Italic lines carry one extra trailing space, so their band is measured
						// one space wider.
						lineText = ((!cb.IsItalic) ? lineText : (lineText + " "));
						// Blank lines are skipped, but the following lines keep their rows because
						// y is computed from lineIndex.
						if (lineText.Trim() == "")
						{
							continue;
						}
						// lineCount > 0 means two or more lines. With one line, right
						// and centred text falls through to the left-aligned band below.
						if (cb.TextAlign == TextAlignment.Right && lineCount > 0)
						{
							Size lineSize = MeasureString1(lineText, font, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
							string trimmedLine = ((!cb.IsItalic) ? lineText.TrimEnd(default(char[])) : (lineText.TrimEnd(default(char[])) + " "));
							Size trimmedSize = MeasureString1(trimmedLine, font, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
							double lineWidth = lineSize.Width;
							// The offset is the gap between the whole text's width and this line's
							// width, scaled. For example, 300 and 200 at scaleY 0.5 with fix 1
							// give 50.
							double rightOffset = (textSize.Width * scaleY - lineWidth * scaleY) / fix;
							Rectangle rightRect = new Rectangle();
							rightRect.Width = lineWidth * scaleY / fix;
							rightRect.Height = bandHeight;
							rightRect.Fill = brush;
							// The filled rectangle is rasterised, turned into a stream and drawn
							// as an XImage at this line's row; the XImage is disposed after
							// drawing.
							WriteableBitmap rightBitmap = new WriteableBitmap(rightRect, null);
							rightBitmap.Invalidate();
							using (XImage rightImage = XImage.FromStream(LoadUtils.GetBase64Image(rightBitmap, false, false)))
							{
								gfx.DrawImage(rightImage, new XRect(xRect.X + rightOffset, top + (double)lineIndex * lineStep / fix, rightRect.Width, bandHeight), 1.0);
							}
							rightBitmap = null;
							continue;
						}
						if (cb.TextAlign == TextAlignment.Center && lineCount > 0)
						{
							Size startTrimmedSize = MeasureString1(lineText.TrimStart(default(char[])), font, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
							Size centerLineSize = MeasureString1(lineText, font, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
							Size endTrimmedSize = MeasureString1(lineText.TrimEnd(default(char[])), font, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
							double startTrimmedWidth = startTrimmedSize.Width;
							double centerLineWidth = centerLineSize.Width;
							double endTrimmedWidth = endTrimmedSize.Width;
							// The centre offset is half the right-aligned gap, so the line's band
							// sits midway within the widest line.
							double centerOffset = (textSize.Width * scaleY - centerLineWidth * scaleY) * 0.5 / fix;
							Rectangle centerRect = new Rectangle();
							centerRect.Width = centerLineSize.Width * scaleY / fix;
							centerRect.Height = bandHeight;
							centerRect.Fill = brush;
							WriteableBitmap centerBitmap = new WriteableBitmap(centerRect, null);
							centerBitmap.Invalidate();
							using (XImage centerImage = XImage.FromStream(LoadUtils.GetBase64Image(centerBitmap, false, false)))
							{
								gfx.DrawImage(centerImage, new XRect(xRect.X + centerOffset, top + (double)lineIndex * lineStep / fix, centerRect.Width, bandHeight), 1.0);
							}
							centerBitmap = null;
							continue;
						}
						// Left and justified text, and any single-line text, gets a band starting
						// at xRect.X as wide as the line.
						Size plainSize = MeasureString1(lineText, font, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
						Rectangle plainRect = new Rectangle();
						plainRect.Width = plainSize.Width * scaleY / fix;
						plainRect.Height = bandHeight;
						plainRect.Fill = brush;
						WriteableBitmap plainBitmap = new WriteableBitmap(plainRect, null);
						plainBitmap.Invalidate();
						using (XImage plainImage = XImage.FromStream(LoadUtils.GetBase64Image(plainBitmap, false, false)))
						{
							gfx.DrawImage(plainImage, new XRect(xRect.X, top + (double)lineIndex * lineStep / fix, plainRect.Width, bandHeight), 1.0);
						}
						plainBitmap = null;
					}
					break;
				}
				default:
				{
					ImageBrushValue imageBrushValue = customerBrush.ImageBrushValue;
					BaseImage imageFrom = imageBrushValue.ImageFrom;
					// The brush translation is negated, so the image is shifted back by TranX and
					// TranY when rendered.
					double offsetX = 0.0 - imageBrushValue.TranX;
					double offsetY = 0.0 - imageBrushValue.TranY;
					double brushWidth = imageBrushValue.Width;
					double brushHeight = imageBrushValue.Height;
					// fitSize is the brush size fitted to the text rectangle's width by the font
					// size. fitScale is that width plus one over the brush width, used when the
					// image is downscaled.
					Size fitSize = Helps.FitTosize(new Size(brushWidth, brushHeight), new Size(xRect.Width, cb.FontSize));
					double fitScale = (fitSize.Width + 1.0) / brushWidth;
					int breakCount = Enumerable.Count<char>(text, (char c) => c == '\n');
					double rowStep = cb.FontSize * cb.LineHeight / FONT_BASE_SIZE;
					double rowHeight = (cb.Height - scaleY * Math.Max(10.0 + font.Height, 0.0) * 0.5 - rowStep * (double)breakCount - marginTop - marginBottom + 10.0) / fix;
					if (breakCount != 0)
					{
						List<Point> linePositions = new List<Point>();
						string lineMask = "";
						string[] rows = text.Split(new char[] { '\n' });
						List<double> lineWidths = new List<double>();
						foreach (string row in rows)
						{
							// lineMask holds one character per row, a space for a blank row and
							// "a" otherwise, so trimming it locates the first and last non-blank
							// rows.
							lineMask = ((row.Trim() == "") ? (lineMask + " ") : (lineMask + "a"));
							// Row widths are measured after dropping trailing whitespace, with one
							// space re-added for italic, and converted to page units.
							Size rowSize = MeasureString1((!cb.IsItalic) ? row.TrimEnd(new char[0]) : (row.TrimEnd(new char[0]) + " "), font, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, 500.0, FONT_BASE_SIZE);
							double rowWidth = rowSize.Width / fix;
							lineWidths.Add(rowWidth);
						}
						double maxWidth = Enumerable.Max((IEnumerable<double>)lineWidths);
						foreach (double item in lineWidths)
						{
							double currentWidth = item;
							if (cb.TextAlign == TextAlignment.Justify || cb.TextAlign == TextAlignment.Left)
							{
								// Each Point holds the row's x offset in X and its width in Y; Y
								// later becomes the drawn image width.
								linePositions.Add(new Point(0.0, currentWidth));
							}
							else if (cb.TextAlign == TextAlignment.Right)
							{
								linePositions.Add(new Point((maxWidth - currentWidth) * scaleY, currentWidth));
							}
							else
							{
								linePositions.Add(new Point((maxWidth - currentWidth) * scaleY / 2.0, currentWidth));
							}
						}
						// firstRow counts the leading blank rows and rowEnd is one past the last
						// non-blank row. For example, rows "", "ab", "", "cd", "" give mask " a a
						// ", so firstRow is 1 and rowEnd is 4.
						int firstRow = lineMask.TrimEnd(default(char[])).Length - lineMask.Trim().Length;
						int rowEnd = lineMask.TrimEnd(default(char[])).Length;
						// A large source (over 1,000,000 pixels) that is shown noticeably smaller
						// and whose fitted area stays under 3,000,000 is rendered once at fitSize
						// with scale and offset; otherwise the full-size path below is used.
						if (imageFrom.Width * imageFrom.Height > 1000000.0 && (brushWidth / imageFrom.Width < 0.8 || brushHeight / imageFrom.Height < 0.8 || fitScale < 0.8) && fitSize.Width * fitSize.Height < 3000000.0)
						{
							WriteableBitmap scaledBitmap = new WriteableBitmap((int)(fitSize.Width + 1.0), (int)(fitSize.Height + 1.0));
							Image scaledSource = new Image();
							scaledSource.Source = imageFrom.Image;
							TransformGroup scaledTransform = new TransformGroup();
							scaledTransform.Children.Add(new ScaleTransform
							{
								ScaleX = fitScale,
								ScaleY = fitScale
							});
							scaledTransform.Children.Add(new TranslateTransform
							{
								X = offsetX * fitScale,
								Y = offsetY * fitScale
							});
							scaledBitmap.Render(scaledSource, scaledTransform);
							scaledBitmap.Invalidate();
							// Rows are drawn from last to first over firstRow..rowEnd-1, including
							// blank rows inside that range. Each row reads the same bitmap into a
							// new XImage.
							for (int rowIndex = rowEnd - 1; rowIndex >= firstRow; rowIndex--)
							{
								using (XImage rowImage = XImage.FromStream(LoadUtils.GetBase64Image(scaledBitmap, false, false)))
								{
									gfx.DrawImage(rowImage, new XRect(xRect.X + linePositions[rowIndex].X, top + (double)rowIndex * rowStep / fix, linePositions[rowIndex].Y * scaleY, rowHeight), 1.0);
								}
							}
							// This break leaves the switch, skipping the full-size path and going
							// straight to Restore.
							break;
						}
						// Full-size path: the bitmap matches the brush size plus one and the image
						// is only translated.
						WriteableBitmap fullBitmap = new WriteableBitmap((int)(imageBrushValue.Width + 1.0), (int)(imageBrushValue.Height + 1.0));
						Image fullSource = new Image();
						fullSource.Source = imageFrom.Image;
						TransformGroup fullTransform = new TransformGroup();
						fullTransform.Children.Add(new TranslateTransform
						{
							X = offsetX,
							Y = offsetY
						});
						fullBitmap.Render(fullSource, fullTransform);
						fullBitmap.Invalidate();
						for (int fullRowIndex = rowEnd - 1; fullRowIndex >= firstRow; fullRowIndex--)
						{
							using (XImage fullRowImage = XImage.FromStream(LoadUtils.GetBase64Image(fullBitmap, false, false)))
							{
								gfx.DrawImage(fullRowImage, new XRect(xRect.X + linePositions[fullRowIndex].X, top + (double)fullRowIndex * rowStep / fix, linePositions[fullRowIndex].Y * scaleY, rowHeight), 1.0);
							}
						}
					}
					else
					{
						// With no line breaks, a single image as wide as the whole measured text
						// is drawn at xRect.X, whatever the alignment.
						string singleText = (cb.IsItalic ? (text + " ") : text);
						Size singleSize = MeasureString1(singleText, font, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
						double singleWidth = singleSize.Width * scaleY / fix;
						// The single-line case uses a 4,000,000-pixel source threshold instead of
						// 1,000,000; the other conditions are the same.
						if (imageFrom.Width * imageFrom.Height > 4000000.0 && (brushWidth / imageFrom.Width < 0.8 || brushHeight / imageFrom.Height < 0.8 || fitScale < 0.8) && fitSize.Width * fitSize.Height < 3000000.0)
						{
							WriteableBitmap singleScaledBitmap = new WriteableBitmap((int)(fitSize.Width + 1.0), (int)(fitSize.Height + 1.0));
							Image singleScaledSource = new Image();
							singleScaledSource.Source = imageFrom.Image;
							TransformGroup singleScaledTransform = new TransformGroup();
							singleScaledTransform.Children.Add(new ScaleTransform
							{
								ScaleX = fitScale,
								ScaleY = fitScale
							});
							singleScaledTransform.Children.Add(new TranslateTransform
							{
								X = offsetX * fitScale,
								Y = offsetY * fitScale
							});
							singleScaledBitmap.Render(singleScaledSource, singleScaledTransform);
							singleScaledBitmap.Invalidate();
							using (XImage singleScaledImage = XImage.FromStream(LoadUtils.GetBase64Image(singleScaledBitmap, false, false)))
							{
								gfx.DrawImage(singleScaledImage, new XRect(xRect.X, top, singleWidth, rowHeight), 1.0);
							}
						}
						else
						{
							WriteableBitmap singleBitmap = new WriteableBitmap((int)(imageBrushValue.Width + 1.0), (int)(imageBrushValue.Height + 1.0));
							Image singleSource = new Image();
							singleSource.Source = imageFrom.Image;
							TransformGroup singleTransform = new TransformGroup();
							singleTransform.Children.Add(new TranslateTransform
							{
								X = offsetX,
								Y = offsetY
							});
							singleBitmap.Render(singleSource, singleTransform);
							singleBitmap.Invalidate();
							using (XImage singleImage = XImage.FromStream(LoadUtils.GetBase64Image(singleBitmap, false, false)))
							{
								gfx.DrawImage(singleImage, new XRect(xRect.X, top, singleWidth, rowHeight), 1.0);
							}
						}
					}
					break;
				}
				case TypeBrush.TransParent:
					// A transparent fill draws nothing, leaving only the clip text and any stroke.
					break;
				}
				// Undoes the horizontal scale and any state left by DrawStringAsClip, so later
				// drawing on gfx is unaffected.
				gfx.Restore();
        }
    }
}
