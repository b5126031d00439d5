using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;



using System.Windows.Threading;

using Xceed.Wpf.Toolkit;

using System.Windows.Resources;
using System.Runtime.CompilerServices;

using BrineRex.Classes.UIs;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrineRex.Classes.Model
{
    internal abstract class Collage
    {
        public Collage()
        {
            images = new ArrayList();

            nsImages = new Dictionary<string, BitmapImage>();
            
            height = 1152;
            width = 1536;
            resolution = 96;

            backgroundIsImage = false;
            backgroundImageIsPattern = false;
            backgroundImagePatternNumberOfRows = -1;
            backgroundIsTransparent = false;
            backgroundImagePath = null;
            backgroundImage = null;
            backgroundColor = Color.FromArgb(255, 245, 245, 245);

            spacing = 0.04;
            cornerRadiusSize = 0;
            drawShadow = true;
            shadowX = 0.2;
            shadowY = -0.2;
            shadowBlur = 0.5;



            // for text:
            textPositions = new ArrayList();


            // for pictures:

            picturePositions = new ArrayList();


            // for user interface:
            dirty = false;
            selectedImagePosition = -1;
            selectedTextPosition = -1;

            dragging = false;
            draggingText = false;
            scalingRotatingText = false;

            lockPictures = false;
            lockText = false;


            translateHolderImage = new BitmapImage(new Uri("pack://application:,,,/Images/move.png"));

            scaleRotateHolderImage = new BitmapImage(new Uri("pack://application:,,,/Images/scale_rotate.png"));
            zoomHolderImage = new BitmapImage(new Uri("pack://application:,,,/Images/scale_only.png"));
            plusImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/plus.png"));
            transparentBackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Images/transparent_background_pattern.png"));


            drawFast = false;

        }

        public string collageType;
        public ArrayList images;
        public Dictionary<string, BitmapImage> nsImages;

        public int height;
        public int width;
        public int resolution;


        public bool backgroundIsImage;
        public bool backgroundImageIsPattern;
        public int backgroundImagePatternNumberOfRows;
        public bool backgroundIsTransparent;
        public string backgroundImagePath;
        public BitmapImage backgroundImage;
        public Color backgroundColor;

        public double spacing;
        public double cornerRadiusSize;
        public bool drawShadow;
        public double shadowX;
        public double shadowY;
        public double shadowBlur;



        public ArrayList textPositions;

        public ArrayList picturePositions;

        public bool dirty;
        public int selectedImagePosition;
        public int selectedTextPosition;

        public bool dragging;
        public bool draggingText;
        public bool scalingRotatingText;

        public bool lockPictures;
        public bool lockText;

        public Point initialLocation;
        public Point currentLocation;
        public Point previousLocation;


        public Point positionOfTranslateHolder;
        public Point positionOfScaleRotateHolder;
        public Point positionOfZoomHolder;

        public BitmapImage translateHolderImage;
        public BitmapImage scaleRotateHolderImage;
        public BitmapImage zoomHolderImage;

        public BitmapImage plusImage;

        public BitmapImage transparentBackgroundImage;

        public bool drawFast;

        public double initialRotationAngle;

        
        public double initialL;



        public double AngleBetweenOrigin(Point origin, Point pt)
        {
            double dx = pt.X - origin.X;
            double dy = pt.Y - origin.Y;
            double inRads = Math.Atan2(dx, dy);
            return inRads;
        }

        public void removeAllSelections()
        {
            selectedImagePosition = Constants.kSelectionNone;
            selectedTextPosition = Constants.kSelectionNone;
        }

        public void removeAllPictureSelections()
        {
            selectedImagePosition = Constants.kSelectionNone;
        }

        public void removeAllTextSelections()
        {
            selectedTextPosition = Constants.kSelectionNone;
        }

        public int ptLiesInTextBoundary(Point point, double w, double h)
        {
            for (int i = textPositions.Count - 1; i >= 0; --i)
            {
                TextPosition tp = (TextPosition)textPositions[i];

                Point transformedPt = new TransformGroup()
                {
                    Children =
                    {
                        new RotateTransform(tp.rotation * 180 / Math.PI),
                        new TranslateTransform(w * tp.center.X, h * tp.center.Y)
                    }
                }.Inverse.Transform(point);

                FormattedText ft = tp.getFormattedText(w);

                Rect r = new Rect(-ft.Width / 2, -ft.Height / 2, ft.Width, ft.Height);

                double offsetInflate = ((r.Width + r.Height) * 0.5) * 0.05;
                Rect rectInflate = new Rect(r.X - offsetInflate, r.Y - offsetInflate, r.Width + (offsetInflate * 2), r.Height + (offsetInflate * 2));

                if (rectInflate.Contains(transformedPt))
                {
                    return i;
                }
            }

            return Constants.kSelectionNone;
        }

        public void setInitialPositionOfHoldersAsPerSelectedText(double w, double h)
        {
            if (selectedTextPosition < 0) return;

            TextPosition tp = (TextPosition)textPositions[selectedTextPosition];

            Point pt = new Point(tp.center.X * w, tp.center.Y * h);


            if (pt.X < (w - 120))
            {
                positionOfScaleRotateHolder = new Point(pt.X + 80, pt.Y - scaleRotateHolderImage.Height / 2);
            }
            else
            {
                positionOfScaleRotateHolder = new Point(pt.X - 80, pt.Y - scaleRotateHolderImage.Height / 2);
            }

        }

        public ArrayList getRandomArrayOfImages()
        {
            ArrayList arrayTemp = new ArrayList(images.Count);

            foreach (object obj in images)
            {
                arrayTemp.Add(obj);
            }

            ArrayList arrayRandom = new ArrayList(images.Count);

            for (int i = 0; i < images.Count; i++)
            {
                int rand = UtilityFunctions.nextRandom(arrayTemp.Count);
                arrayRandom.Add(arrayTemp[rand]);
                arrayTemp.RemoveAt(rand);
            }


            return arrayRandom;

        }

        public Size getFrameSizeInWidthScaleForImage(BitmapImage image, Point centerPoint, Size pastedRectSize)
        {
            Size pastedImageSize = new Size(1, (image.Height * 1.0f) / image.Width);

            double tempWidthScale;
            double tempHeightScale;

            if (centerPoint.X <= (pastedImageSize.Width / 2.0f) && centerPoint.Y <= (pastedImageSize.Height / 2.0f))
            {
                tempWidthScale = (2 * centerPoint.X);
                tempHeightScale = (2 * centerPoint.Y);
            }
            else
                if (centerPoint.X <= (pastedImageSize.Width / 2.0f) && centerPoint.Y >= (pastedImageSize.Height / 2.0f))
                {
                    tempWidthScale = (2 * centerPoint.X);
                    tempHeightScale = (2 * (pastedImageSize.Height - centerPoint.Y));
                }
                else
                    if (centerPoint.X >= (pastedImageSize.Width / 2.0f) && centerPoint.Y <= (pastedImageSize.Height / 2.0f))
                    {
                        tempWidthScale = (2 * (pastedImageSize.Width - centerPoint.X));
                        tempHeightScale = (2 * (centerPoint.Y));
                    }
                    else
                    {
                        tempWidthScale = (2 * (pastedImageSize.Width - centerPoint.X));
                        tempHeightScale = (2 * (pastedImageSize.Height - centerPoint.Y));
                    }

            double tempLarger, tempSmaller;

            if (pastedRectSize.Width / pastedRectSize.Height < tempWidthScale / tempHeightScale)
            {
                tempSmaller = tempHeightScale;
                tempLarger = tempSmaller * (pastedRectSize.Width / pastedRectSize.Height);
            }
            else
            {
                tempLarger = tempWidthScale;
                tempSmaller = tempLarger * (pastedRectSize.Height / pastedRectSize.Width);
            }

            return new Size(tempLarger, tempSmaller);
        }



        public Rect getImageInsetRectWithPanZoomSpecified(BitmapImage imageToDraw, Rect rect, PanZoomPos panZoomValue)
        {
            Size szImage = new Size(imageToDraw.Width, imageToDraw.Height);


            double w = szImage.Width * panZoomValue.l;
            double h = w * (rect.Height / rect.Width);

            double x = szImage.Width * panZoomValue.cx - w / 2;
            double y = szImage.Height * panZoomValue.cy - h / 2;

            if (x < -Constants.kPanZoomEpsilon || y < -Constants.kPanZoomEpsilon || x + w > szImage.Width + Constants.kPanZoomEpsilon || y + h > szImage.Height + Constants.kPanZoomEpsilon)
            {
                double lengthScale; //because current image.width is scale's width as per _panZoom.l * src.w
                double widthScale;  //because current image.height is scale's height as per _panZoom.l * _panZoom.l * src.h

                if (panZoomValue.cx <= 0.5 && panZoomValue.cy <= 0.5)
                {
                    lengthScale = (2 * panZoomValue.cx);
                    widthScale = (2 * panZoomValue.cy);

                }
                else
                    if (panZoomValue.cx <= 0.5 && panZoomValue.cy >= 0.5)
                    {
                        lengthScale = (2 * panZoomValue.cx);
                        widthScale = (2 * (1.0f - panZoomValue.cy));
                    }
                    else
                        if (panZoomValue.cx >= 0.5 && panZoomValue.cy <= 0.5)
                        {
                            lengthScale = (2 * (1.0f - panZoomValue.cx));
                            widthScale = (2 * (panZoomValue.cy));
                        }
                        else
                        {
                            lengthScale = (2 * (1.0f - panZoomValue.cx));
                            widthScale = (2 * (1.0f - panZoomValue.cy));
                        }


                if ((rect.Width / rect.Height) < (lengthScale * szImage.Width) / (widthScale * szImage.Height))
                {
                    h = widthScale * szImage.Height;

                    w = h * (rect.Width / rect.Height);


                    x = szImage.Width * panZoomValue.cx - (w) / 2.0;
                    y = szImage.Height * panZoomValue.cy - (h) / 2.0;
                }
                else
                {
                    w = (lengthScale * szImage.Width);

                    h = w * (rect.Height / rect.Width);

                    x = szImage.Width * panZoomValue.cx - (w) / 2.0;
                    y = szImage.Height * panZoomValue.cy - (h) / 2.0;
                }
            }

            return new Rect(x, y, w, h);
        }

        public Rect getImageInsetRect(BitmapImage imageToDraw, Rect rect, PanZoomPos panZoomValue)
        {
            Size szImage = new Size(imageToDraw.Width, imageToDraw.Height);

            Rect rectInsetRect;

            if (panZoomValue != null)
            {
                rectInsetRect = getImageInsetRectWithPanZoomSpecified(imageToDraw, rect, panZoomValue);
            }
            else
            {
                Rect rectTemp = new Rect(0, 0, szImage.Width, szImage.Height);

                double insetWidth;
                double insetHeight;

                if (szImage.Height / szImage.Width < rect.Height / rect.Width)
                {
                    insetWidth = (szImage.Width - rect.Width * (szImage.Height / rect.Height)) / 2.0;
                    insetHeight = 0;
                }
                else
                {
                    insetWidth = 0;
                    insetHeight = (szImage.Height - rect.Height * (szImage.Width / rect.Width)) / 2.0;
                }

                rectInsetRect = Rect.Inflate(rectTemp, -insetWidth, -insetHeight);
            }



            return rectInsetRect;
        }

        public void drawNSImage1(ContainerVisual containerVisual, string imageToDrawPath, bool actual, bool isBackground, Rect rect, PanZoomPos panZoomValue, double alpha, double radius)
        {

            BitmapImage imageToUse = null;

            if (isBackground)
            {
                if (backgroundImage == null)
                {
                    setBackgroundImageByPath(backgroundImagePath);
                }
                imageToUse = backgroundImage;
            }
            else
            {
                imageToUse = getNsImage(imageToDrawPath, false, -1);
            }



            Rect rectInsetRect = getImageInsetRect(imageToUse, rect, panZoomValue);


            double buffFrameScale = rect.Width / (rectInsetRect.Width / imageToUse.Width);

            double buffFrameHeight = buffFrameScale * (imageToUse.Height / imageToUse.Width);

            double buffImageCornerX = rect.X - rectInsetRect.X * buffFrameScale / imageToUse.Width;
            double buffImageCornerY = rect.Y - rectInsetRect.Y * buffFrameHeight / imageToUse.Height;


            Rect buffFrameRect = new Rect(buffImageCornerX, buffImageCornerY, buffFrameScale, buffFrameHeight);


            if (actual)
            {
                imageToUse = getNsImage(imageToDrawPath, true, (int)buffFrameHeight);
            }

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                RectangleGeometry rectangleGeometry = new RectangleGeometry(rect, radius, radius);
                drawingContext.PushClip(rectangleGeometry);
                drawingContext.DrawImage(imageToUse, buffFrameRect);
            }

            drawingVisual.Clip = new RectangleGeometry(rect);
            drawingVisual.Opacity = alpha;

            containerVisual.Children.Add(drawingVisual);


        }

        public void drawNSImage1(ContainerVisual containerVisual, string imageToDrawPath, bool actual, bool isBackground, Rect rect, PanZoomPos panZoomValue, double alpha)
        {
            drawNSImage1(containerVisual, imageToDrawPath, actual, isBackground, rect, panZoomValue, alpha, 0);
        }

        public void drawFullImage1(ContainerVisual containerVisual, BitmapImage imageToDraw, Rect rect, PanZoomPos panZoomValue, double alpha)
        {
            Rect rectInsetRect = getImageInsetRect(imageToDraw, rect, panZoomValue);

            double buffFrameScale = rect.Width / (rectInsetRect.Width / imageToDraw.Width);

            double buffFrameHeight = buffFrameScale * (imageToDraw.Height / imageToDraw.Width);


            double buffImageCornerX, buffImageCornerY;

            buffImageCornerX = rect.X - rectInsetRect.X * buffFrameScale / imageToDraw.Width;
            buffImageCornerY = rect.Y - rectInsetRect.Y * buffFrameHeight / imageToDraw.Height;

            Rect buffFrameRect = new Rect(buffImageCornerX, buffImageCornerY, buffFrameScale, buffFrameHeight);



            DrawingVisual drawingVisual = new DrawingVisual();
            


            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawImage(imageToDraw, buffFrameRect);
            }


            drawingVisual.Opacity = alpha;
            containerVisual.Children.Add(drawingVisual);
        }






        public void copyCommonSettings(Collage sourceCollage)
        {
            dirty = sourceCollage.dirty;

            backgroundIsImage = sourceCollage.backgroundIsImage;
            backgroundImageIsPattern = sourceCollage.backgroundImageIsPattern;
            backgroundImagePatternNumberOfRows = sourceCollage.backgroundImagePatternNumberOfRows;
            backgroundIsTransparent = sourceCollage.backgroundIsTransparent;
            backgroundColor = sourceCollage.backgroundColor;
            backgroundImagePath = sourceCollage.backgroundImagePath;
            backgroundImage = sourceCollage.backgroundImage;
            drawShadow = sourceCollage.drawShadow;

            shadowX = sourceCollage.shadowX;
            shadowY = sourceCollage.shadowY;
            shadowBlur = sourceCollage.shadowBlur;

            height = sourceCollage.height;
            width = sourceCollage.width;
            resolution = sourceCollage.resolution;

            textPositions = sourceCollage.textPositions;
            cornerRadiusSize = sourceCollage.cornerRadiusSize;

        }

        /*
         NB: actual should happen only when images are in documents directory from the kCopyToDocumentsDirectory
        */
        public BitmapImage getNsImage(string path, bool actual, int restrictedHeight)
        {
            if (actual)
            {
                UtilityFunctions.askGCToRun();
                return UtilityFunctions.getBitmapImage(path, true, restrictedHeight);
            }

            return nsImages[path];

        }

        public string jsonStringRepresentation()
        {
            Dictionary<object, object> dict = new Dictionary<object, object>();

            dict = addMyPropertiesTo(dict);

            string str = JsonConvert.SerializeObject(dict, Formatting.None);
            
            return str;
        }

        public byte[] jsonStringNSData()
        {
            string str = jsonStringRepresentation();

            byte[] data = ASCIIEncoding.UTF8.GetBytes(str);

            return data;



        }

        public virtual Dictionary<object, object> addMyPropertiesTo(Dictionary<object, object> dict)
        {
            
            dict.Add("description", "Collage created using ZalvoLio for Windows application from www.photo-app.example");
            dict.Add("cs", collageType);
            dict.Add("is", images);

            dict.Add("h", height);
            dict.Add("w", width);
            dict.Add("resk", resolution);

            dict.Add("ibi", backgroundIsImage);
            dict.Add("ibip", backgroundImageIsPattern);
            dict.Add("bipnor", backgroundImagePatternNumberOfRows);
            dict.Add("ibt", backgroundIsTransparent);
            if ((backgroundImagePath != null) && (backgroundImagePath.Length > 0))
            {
                dict.Add("bip", backgroundImagePath);
            }
            dict.Add("bc", UtilityFunctions.getJsonDictionaryForColor(backgroundColor));
            dict.Add("sp", spacing);
            dict.Add("cr", cornerRadiusSize);
            dict.Add("ids", drawShadow);
            dict.Add("sx", shadowX);
            dict.Add("sy", shadowY);
            dict.Add("sbl", shadowBlur);

            ArrayList tpArrayList = new ArrayList();

            foreach (TextPosition tp in textPositions)
            {
                tpArrayList.Add(tp.getJsonDictionary());


            }

            dict.Add("tp", tpArrayList);

            ArrayList ppArrayList = new ArrayList();

            foreach (Position position in picturePositions)
            {
                ppArrayList.Add(position.getJsonDictionary());

            }

            dict.Add("pp", ppArrayList);

            return dict;
        }

        public virtual void setMyPropertiesFrom(Dictionary<object, object> dict)
        {
            images.Clear();

            JArray buffImages = (JArray)dict["is"];

            if (buffImages != null)
            {
                foreach (JValue jstring in buffImages)
                {
                    images.Add(jstring.ToObject<string>());
                }
            }

            if (dict.ContainsKey("h"))
            {
                height = (int)((Int64)dict["h"]);
            }

            if (dict.ContainsKey("w"))
            {
                width = (int)((Int64)dict["w"]);
            }

            if (dict.ContainsKey("resk"))
            {
                resolution = (int)((Int64)dict["resk"]);
            }
            else
            {
                resolution = 96;
            }

            if (dict.ContainsKey("ibi"))
            {
                backgroundIsImage = (bool)dict["ibi"];
            }

            if (dict.ContainsKey("ibip"))
            {
                backgroundImageIsPattern = (bool)dict["ibip"];
            }

            if (dict.ContainsKey("bipnor"))
            {
                backgroundImagePatternNumberOfRows = (int)(Int64)dict["bipnor"];
            }

            if (dict.ContainsKey("ibt"))
            {
                backgroundIsTransparent = (bool)dict["ibt"];
            }

            if (dict.ContainsKey("bip"))
            {
                backgroundImagePath = (string)dict["bip"];
            }

            if (dict.ContainsKey("bc"))
            {
                backgroundColor = UtilityFunctions.getColorFromJsonDictionary(((JObject)dict["bc"]).ToObject<Dictionary<object, object>>());
            }

            if (dict.ContainsKey("sp"))
            {
                spacing = (double)dict["sp"];
            }

            if (dict.ContainsKey("cr"))
            {
                cornerRadiusSize = (double)dict["cr"];
            }
            else
            {
                cornerRadiusSize = 0;
            }

            if (dict.ContainsKey("ids"))
            {
                drawShadow = (bool)dict["ids"];
            }

            if (dict.ContainsKey("sx"))
            {
                shadowX = (double)dict["sx"];
            }

            if (dict.ContainsKey("sy"))
            {
                shadowY = (double)dict["sy"];
            }

            if (dict.ContainsKey("sbl"))
            {
                shadowBlur = (double)dict["sbl"];
            }

            textPositions.Clear();
            JArray tpArrayList = (JArray)dict["tp"];

            if (tpArrayList != null)
            {
                foreach (JObject stpDict in tpArrayList)
                {
                    TextPosition tp = new TextPosition();
                    tp.setMyPropertiesFrom(stpDict.ToObject<Dictionary<object, object>>());
                    textPositions.Add(tp);
                }


            }

            picturePositions.Clear();
            JArray ppArrayList = (JArray)dict["pp"];

            if (ppArrayList != null)
            {
                foreach (JObject stpDict in ppArrayList)
                {
                    Position position = getBrandNewPosition();
                    position.setMyPropertiesFrom(stpDict.ToObject<Dictionary<object, object>>());
                    picturePositions.Add(position);
                }
            }

        }

        public void removeSelectedTextOrPicture()
        {
            removeSelectedText();
            removeSelectedPicture();
        }


        public void mouseDownAt(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {
            if (!lockPictures && !lockText)
            {
                mouseDownAtTextLayer(onScreenDrawingView, point, w, h);

                if (selectedTextPosition != Constants.kSelectionNone) return;

                mouseDownAtPictureLayer(onScreenDrawingView, point, w, h);



            }
            else if (lockPictures && !lockText)
            {
                mouseDownAtTextLayer(onScreenDrawingView, point, w, h);
            }
            else if (lockText && !lockPictures)
            {
                mouseDownAtPictureLayer(onScreenDrawingView, point, w, h);
            }
        }

        public void mouseDraggedAt(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {

            if (!lockPictures && !lockText)
            {
                if ((selectedTextPosition == Constants.kSelectionNone) && (selectedImagePosition != Constants.kSelectionNone))
                {
                    mouseDraggedAtPictureLayer(onScreenDrawingView, point, w, h);
                    if (selectedImagePosition != Constants.kSelectionNone) return;
                    mouseDraggedAtTextLayer(onScreenDrawingView, point, w, h);
                }
                else
                {
                    mouseDraggedAtTextLayer(onScreenDrawingView, point, w, h);
                    if (selectedTextPosition != Constants.kSelectionNone) return;
                    mouseDraggedAtPictureLayer(onScreenDrawingView, point, w, h);
                }
            }
            else if (lockPictures && !lockText)
            {
                mouseDraggedAtTextLayer(onScreenDrawingView, point, w, h);
            }
            else if (lockText && !lockPictures)
            {
                mouseDraggedAtPictureLayer(onScreenDrawingView, point, w, h);
            }
        }

        public void mouseUpAt(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h)
        {

            if (!lockPictures && !lockText)
            {

                if ((selectedTextPosition == Constants.kSelectionNone) && (selectedImagePosition != Constants.kSelectionNone))
                {
                    mouseUpAtPictureLayer(onScreenDrawingView, point, w, h);
                    if (selectedImagePosition != Constants.kSelectionNone) return;
                    mouseUpAtTextLayer(onScreenDrawingView, point, w, h);
                }
                else
                {
                    mouseUpAtTextLayer(onScreenDrawingView, point, w, h);
                    if (selectedTextPosition != Constants.kSelectionNone) return;
                    mouseUpAtPictureLayer(onScreenDrawingView, point, w, h);
                }
            }
            else if (lockPictures && !lockText)
            {
                mouseUpAtTextLayer(onScreenDrawingView, point, w, h);
            }
            else if (lockText && !lockPictures)
            {
                mouseUpAtPictureLayer(onScreenDrawingView, point, w, h);
            }
        }




        public void drawYourselfOnCurrentContextInWidth(ContainerVisual containerVisual, double w, double h, bool actual)
        {
            if (actual == true)
            {
                drawFast = false;
            }
            


            if (backgroundIsTransparent)
            {
                if (!actual)
                {
                    int rowNumber = (int)((w / transparentBackgroundImage.Width) + 1);
                    int columnNumber = (int)((h / transparentBackgroundImage.Height) + 1);

                    for (int j = 0; j < rowNumber; j++)
                    {
                        for (int i = 0; i < columnNumber; i++)
                        {
                            DrawingVisual drawingVisual = new DrawingVisual();
                            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                            {
                                drawingContext.DrawImage(transparentBackgroundImage, new Rect(j * transparentBackgroundImage.Width, i * transparentBackgroundImage.Height, transparentBackgroundImage.Width, transparentBackgroundImage.Height));
                            }
                            containerVisual.Children.Add(drawingVisual);

                        }

                    }
                }
            }
            else if (backgroundIsImage)
            {
                if (backgroundImage == null)
                {
                    setBackgroundImageByPath(backgroundImagePath);
                }

                if (backgroundImageIsPattern)
                {
                    if (backgroundImagePatternNumberOfRows <= 0)
                    {
                        backgroundImagePatternNumberOfRows = (int)((height / (resolution * 1.0)) / (backgroundImage.Height / 96.0f)) + 2;
                    }


                    double lBackground = h / (backgroundImagePatternNumberOfRows * 1.0f);
                    double hBackground = lBackground * (backgroundImage.Width / backgroundImage.Height);
                    int columnNumber = (int)(w / hBackground) + 1;


                    double xOff = ((columnNumber * hBackground) - w) / 2.0f;
                    double yOff = ((backgroundImagePatternNumberOfRows * lBackground) - h) / 2.0f;

                    for (int j = 0; j < columnNumber; j++)
                    {
                        for (int i = 0; i < backgroundImagePatternNumberOfRows; i++)
                        {
                            DrawingVisual drawingVisual = new DrawingVisual();
                            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                            {
                                drawingContext.DrawImage(backgroundImage, new Rect(j * hBackground - xOff, i * lBackground - yOff, hBackground, lBackground));
                            }
                            containerVisual.Children.Add(drawingVisual);

                        }

                    }
                }
                else
                {

                    drawNSImage1(containerVisual, backgroundImagePath, actual, true, new Rect(0, 0, w, h), null, 1.0f);
                }
            }
            else
            {
                DrawingVisual drawingVisual = new DrawingVisual();

                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.DrawRectangle(new SolidColorBrush(backgroundColor), null, new Rect(0, 0, w, h));
                }

                containerVisual.Children.Add(drawingVisual);
            }

            drawYourPicturePatternOnCurrentContextInWidth(containerVisual, w, h, actual);

            drawYourTextOnCurrentContextInWidth(containerVisual, w, h, actual);



            if (actual == true)
            {

                if (!ValidateLicense.hasExistingValidLicense())
                {
                    if (ValidateLicense.isTrialExpired() == true)
                    {

                        string str = "photo-app.example";

                        double limitingDimension = w < h ? w : h;

                        double sizeOfText = 50 * (limitingDimension / 1800);    // found correct final (PA) value by experimentation

                        FormattedText ftBlackText = new FormattedText(
                                str,
                                System.Globalization.CultureInfo.InstalledUICulture,
                                FlowDirection.LeftToRight,
                                new Typeface(new FontFamily("Verdana"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                                sizeOfText, new SolidColorBrush(Color.FromRgb(0, 0, 0)));

                        FormattedText ftWhiteText = new FormattedText(
                                str,
                                System.Globalization.CultureInfo.InstalledUICulture,
                                FlowDirection.LeftToRight,
                                new Typeface(new FontFamily("Verdana"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                                sizeOfText, new SolidColorBrush(Color.FromRgb(255, 255, 255)));


                        int repeats = (int)(w / ftBlackText.Width);
                        repeats = repeats / 3; //to avoid more than 6 -ish black and white text pairs per row
                        if (repeats < 1)
                        {
                            repeats = 1;
                        }


                        int maxRow = (int)(h / ftBlackText.Height);
                        maxRow = maxRow / 6;
                        if (maxRow < 1)
                        {
                            maxRow = 1;
                        }


                        bool even = false;

                        for (int i = 0; i < repeats; i++)
                        {
                            for (int j = 0; j < maxRow; j++)
                            {
                                DrawingVisual drawingVisual = new DrawingVisual();
                                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                                {

                                    Point pt = new Point(10 + (w / repeats) * i, 10 + (h / maxRow) * j);                                            //10 values for border balance
                                    if (even)
                                    {
                                        drawingContext.DrawText(ftWhiteText, pt);
                                    }
                                    else
                                    {
                                        drawingContext.DrawText(ftBlackText, pt);
                                    }

                                }
                                containerVisual.Children.Add(drawingVisual);
                                even = !even;
                            }
                        }


                    }
                }
            }
        }







        public virtual void setOrientation(int orientation)
        {
            //the numbers we recieve here are
            //the tags on the menu items
            //Tag=0 => landscape
            //Tag=1 => portrait

            removeAllSelections(); // to reposition texts

            if (orientation == 0)
            {
                if (height <= width) return;

                //Now we are currently in Portrait orientation
                //as the user is trying to change to Landscape
                //So exchange the height and width to make it matching

                int tempHeight = height;
                height = width;
                width = tempHeight;
            }
            else if (orientation == 1)
            {
                if (height >= width) return;

                //Now we are currently in Landscape orientation
                //as the user is trying to change to Portrait
                //So exchange the height and width to make it matching

                int tempHeight = height;
                height = width;
                width = tempHeight;
            }
        }

        public virtual void setCollageSizeWidth(CollageSize newSize)
        {
            removeAllSelections(); // to reposition texts

            if (true == newSize.orientationMatters)
            {
                //we want this only for FLICKR size & QUARTER sheet for now
                width = newSize.pixelWidth;
                height = newSize.pixelHeight;
            }
            else
            {   //Not checking orientationMatters for these sizes 
                //User could have create a collage in portrait or in landscape mode using the new 

                //as the new sizes are part of the total screen area
                //that can be used for a view

                if (height > width)
                {
                    height = (newSize.pixelHeight > newSize.pixelWidth ? newSize.pixelHeight : newSize.pixelWidth);
                    width = (newSize.pixelHeight > newSize.pixelWidth ? newSize.pixelWidth : newSize.pixelHeight);
                }
                else
                {
                    height = (newSize.pixelHeight > newSize.pixelWidth ? newSize.pixelWidth : newSize.pixelHeight);
                    width = (newSize.pixelHeight > newSize.pixelWidth ? newSize.pixelHeight : newSize.pixelWidth);
                }
            }

            resolution = (int)newSize.resolution;
        }


        /*===========================================*/
        // for the background
        //==========================================
        public void setBackgroundImageByPath(string path)
        {
            BitmapImage image = UtilityFunctions.getBitmapImage(path, false, 640);

            if (image != null)
            {
                backgroundImagePath = path;
                backgroundImage = image;
                backgroundIsImage = true;
            }

        }
        /*===========================================*/




        /*
        // for the texts
        */

        public void addNewText()
        {
            removeAllSelections();

            if (textPositions.Count > 0)
            {
                TextPosition textPos = (TextPosition)textPositions[textPositions.Count - 1];
                textPositions.Add(textPos.createNewTextPositionByCopyingMyProperties());
            }
            else
            {
                textPositions.Add(new TextPosition());
            }

            if (!lockText)
            {
                selectedTextPosition = textPositions.Count - 1;
            }


            positionOfScaleRotateHolder = new Point(440, 240);


        }

        public void removeSelectedText()
        {
            if (selectedTextPosition >= 0)
            {
                int pos = selectedTextPosition;
                removeAllTextSelections();

                textPositions.RemoveAt(pos);
            }
        }

        public void setTextAlignment(int alignment)
        {
            TextPosition tp = getSelectedTextPositionObject();
            if (tp == null) return;

            if (alignment == Constants.KAlignmentLeft)
            {
                tp.alignment = TextAlignment.Left;

            }
            else if (alignment == Constants.kAlignmentCenter)
            {
                tp.alignment = TextAlignment.Center;

            }
            else if (alignment == Constants.KAlignmentRight)
            {
                tp.alignment = TextAlignment.Right;
            }

        }

        public void setTextColor(Color color)
        {
            TextPosition tp = getSelectedTextPositionObject();
            if (tp != null) tp.color = color;
        }

        public void setTextOpacity(double opacity)
        {
            TextPosition tp = getSelectedTextPositionObject();
            if (tp != null) tp.opacity = opacity;
        }

        public void setTextBackgroundColor(Color color)
        {
            TextPosition tp = getSelectedTextPositionObject();
            if (tp != null) tp.textBackgroundColor = color;
        }

        public void setTextBackgroundOpacity(double opacity)
        {
            TextPosition tp = getSelectedTextPositionObject();
            if (tp != null) tp.textBackgroundOpacity = opacity;
        }

        public void mouseDownAtTextLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h) //Point point, double w, double h
        {
            initialLocation = point;
            previousLocation = point;
            currentLocation = point;

            draggingText = false;
            scalingRotatingText = false;

            if (selectedTextPosition >= 0)
            {
                if (new Rect(positionOfScaleRotateHolder.X, positionOfScaleRotateHolder.Y, scaleRotateHolderImage.Width, scaleRotateHolderImage.Height).Contains(initialLocation))
                {
                    scalingRotatingText = true;

                    initialRotationAngle = ((TextPosition)(textPositions[selectedTextPosition])).rotation;


                    onScreenDrawingView.Cursor = Cursors.Hand;
                }
            }


            if (scalingRotatingText == false)
            {
                removeAllTextSelections();

                int op = ptLiesInTextBoundary(point, w, h);
                if (op >= 0)
                {
                    removeAllPictureSelections();

                    selectedTextPosition = op;

                    setInitialPositionOfHoldersAsPerSelectedText(w, h);

                    onScreenDrawingView.Cursor = Cursors.Hand;
                }
            }


        }

        public void mouseDraggedAtTextLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h) //Point point, double w, double h
        {
            draggingText = true;
            previousLocation = currentLocation;
            currentLocation = point;

            if (selectedTextPosition >= 0)
            {
                TextPosition tp = ((TextPosition)textPositions[selectedTextPosition]);

                if (scalingRotatingText)
                {
                    Point buffLocation = new Point(tp.center.X * w, tp.center.Y * h);



                    double previousDistance = UtilityFunctions.distanceBetweenPt1(buffLocation, previousLocation);
                    double currentDistance = UtilityFunctions.distanceBetweenPt1(buffLocation, currentLocation);

                    tp.ftSize = tp.ftSize * (currentDistance / previousDistance);


                    double initialAngle = AngleBetweenOrigin(buffLocation, initialLocation);

                    double currentAngle = AngleBetweenOrigin(buffLocation, currentLocation);


                    int diff = (int)((initialRotationAngle + (initialAngle - currentAngle)) / Math.PI * 180);



                    tp.rotation = diff * Math.PI / 180;



                }
                else
                {
                    double xDiffInMove = (currentLocation.X - previousLocation.X) / w;
                    double yDiffInMove = (currentLocation.Y - previousLocation.Y) / h;


                    tp.center = new Point(tp.center.X + xDiffInMove, tp.center.Y + yDiffInMove);



                }
            }

        }

        public void mouseUpAtTextLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h) //Point point, double w, double h
        {
            draggingText = false;
            previousLocation = currentLocation;
            currentLocation = point;

            if (selectedTextPosition >= 0)
            {
                onScreenDrawingView.Cursor = Cursors.Arrow;

                setInitialPositionOfHoldersAsPerSelectedText(w, h);
            }

            scalingRotatingText = false;
        }

        public void drawYourTextOnCurrentContextInWidth(ContainerVisual containerVisual, double w, double h, bool actual)
        {
            if (textPositions.Count <= 0) return;


            for (int i = 0; i < textPositions.Count; ++i)
            {
                TextPosition tp = (TextPosition)textPositions[i];

                DrawingVisual drawingVisual = new DrawingVisual();
                DrawingVisual drawingVisualTextBackground = new DrawingVisual();

                using (DrawingContext drawingContextTextBackground = drawingVisualTextBackground.RenderOpen())
                {
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {

                        drawingContext.PushTransform(new TranslateTransform(w * tp.center.X, h * tp.center.Y));
                        drawingContext.PushTransform(new RotateTransform(tp.rotation * 180 / Math.PI));

                        drawingContextTextBackground.PushTransform(new TranslateTransform(w * tp.center.X, h * tp.center.Y));
                        drawingContextTextBackground.PushTransform(new RotateTransform(tp.rotation * 180 / Math.PI));

                        FormattedText ft = tp.getFormattedText(w);

                        double xOffset = 0;
                        if ((int)ft.TextAlignment == (int)Constants.KAlignmentLeft)
                        {
                            xOffset = -ft.Width / 2;
                        }
                        else if (ft.TextAlignment == TextAlignment.Center)
                        {
                            xOffset = 0;
                        }
                        else if (ft.TextAlignment == TextAlignment.Right)
                        {
                            xOffset = ft.Width / 2;
                        }

                        drawingContext.DrawText(ft, new Point(xOffset, -ft.Height / 2));


                        Rect r = new Rect(-ft.Width / 2, -ft.Height / 2, ft.Width, ft.Height);

                        double offsetInflate = ((r.Width + r.Height) * 0.5) * 0.05;
                        Rect rectInflate = new Rect(r.X - offsetInflate, r.Y - offsetInflate, r.Width + (offsetInflate * 2), r.Height + (offsetInflate * 2));

                        drawingContextTextBackground.DrawRectangle(new SolidColorBrush(tp.textBackgroundColor), null, rectInflate);

                        if ((!actual) && (selectedTextPosition == i))
                        {
                            drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5f), rectInflate);
                            drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5f), rectInflate);
                        }




                    }
                }


                if (tp.drawShadows)
                {

                    DropShadowEffect dropShadowEffect1 = null;

                    dropShadowEffect1 = new DropShadowEffect();

                    dropShadowEffect1.BlurRadius = 30 * (w / 2400) * tp.shadowRadiusBlurScale;     //default value decided through experimentation
                    dropShadowEffect1.Opacity = 0.7;

                    double xShadowOffsetInPoints = (tp.ftSize / 9) * tp.xShadowOffsetScale * (w * 1.0f / 2400);
                    double yShadowOffsetInPoints = (tp.ftSize / 9) * tp.yShadowOffsetScale * (w * 1.0f / 2400);

                    dropShadowEffect1.Direction = Math.Atan2(yShadowOffsetInPoints, xShadowOffsetInPoints) * (180 / Math.PI);
                    dropShadowEffect1.ShadowDepth = Math.Sqrt(xShadowOffsetInPoints * xShadowOffsetInPoints + yShadowOffsetInPoints * yShadowOffsetInPoints);

                    if (actual)
                    {
                        dropShadowEffect1.RenderingBias = RenderingBias.Quality;
                    }
                    else
                    {
                        dropShadowEffect1.RenderingBias = RenderingBias.Performance;
                    }

                    drawingVisual.Effect = dropShadowEffect1;






                    DropShadowEffect dropShadowEffect2 = null;

                    dropShadowEffect2 = new DropShadowEffect();

                    dropShadowEffect2.BlurRadius = 30 * (w / 2400) * tp.shadowRadiusBlurScale;     //default value decided through experimentation
                    dropShadowEffect2.Opacity = 0.7;

                    double xBackgroundShadowOffsetInPoints = tp.xShadowOffsetScale * (w / 2400) * 30;
                    double yBackgroundShadowOffsetInPoints = tp.yShadowOffsetScale * (w / 2400) * 30;


                    dropShadowEffect2.Direction = Math.Atan2(yBackgroundShadowOffsetInPoints, xBackgroundShadowOffsetInPoints) * (180 / Math.PI);
                    dropShadowEffect2.ShadowDepth = Math.Sqrt(xBackgroundShadowOffsetInPoints * xBackgroundShadowOffsetInPoints + yBackgroundShadowOffsetInPoints * yBackgroundShadowOffsetInPoints);

                    if (actual)
                    {
                        dropShadowEffect2.RenderingBias = RenderingBias.Quality;
                    }
                    else
                    {
                        dropShadowEffect2.RenderingBias = RenderingBias.Performance;
                    }

                    drawingVisualTextBackground.Effect = dropShadowEffect2;



                }


                drawingVisualTextBackground.Opacity = tp.textBackgroundOpacity;
                drawingVisual.Opacity = tp.opacity;



                containerVisual.Children.Add(drawingVisualTextBackground);
                containerVisual.Children.Add(drawingVisual);

            }


            if ((selectedTextPosition >= 0) && (!actual))
            {
                if ((!draggingText) || (scalingRotatingText))
                {

                    Point pt = positionOfScaleRotateHolder;

                    if ((draggingText) && (scalingRotatingText))
                    {
                        pt.X = pt.X + (currentLocation.X - initialLocation.X);

                        pt.Y = pt.Y + (currentLocation.Y - initialLocation.Y);
                    }

                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        drawingContext.DrawImage(scaleRotateHolderImage, new Rect(pt.X, pt.Y, scaleRotateHolderImage.Width, scaleRotateHolderImage.Height));
                    }

                    containerVisual.Children.Add(drawingVisual);
                }

                if (scalingRotatingText)
                {
                    TextPosition tp = (TextPosition)textPositions[selectedTextPosition];


                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        drawingContext.PushTransform(new TranslateTransform(w * tp.center.X, h * tp.center.Y));
                        drawingContext.PushTransform(new RotateTransform(tp.rotation * 180 / Math.PI));

                        Rect r = new Rect(-plusImage.Width / 2, -plusImage.Height / 2, plusImage.Width, plusImage.Height);
                        drawingContext.DrawImage(plusImage, r);
                    }
                }

            }

        }


        public bool getPictureOrTextInDrawingViewSelected()
        {
            if (selectedImagePosition >= 0)
            {
                return true;
            }

            if (selectedTextPosition >= 0)
            {
                return true;
            }

            return false;

        }

        public bool getPictureInDrawingViewSelected()
        {
            if (selectedImagePosition >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool getTextInDrawingViewSelected()
        {
            if (selectedTextPosition >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        public TextPosition getSelectedTextPositionObject()
        {
            if (selectedTextPosition == Constants.kSelectionNone)
            {
                return null;
            }

            return ((TextPosition)textPositions[selectedTextPosition]);
        }




        // Methods to implement
        public abstract Position getBrandNewPosition();

        public abstract void addPictures(ArrayList pictures, Dictionary<string, BitmapImage> addedNsImages);

        public abstract void removePictures(ArrayList indexesArray);

        public abstract void shuffle();

        public abstract void setSelectedPictureAsBackground();

        public abstract void removeSelectedPicture();

        public abstract void mouseDownAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h);

        public abstract void mouseDraggedAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h);

        public abstract void mouseUpAtPictureLayer(OnScreenDrawingView onScreenDrawingView, Point point, double w, double h);

        public abstract void drawYourPicturePatternOnCurrentContextInWidth(ContainerVisual containerVisual, double w, double h, bool actual);



    }
}
