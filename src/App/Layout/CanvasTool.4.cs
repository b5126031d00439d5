/*
 * Writes the canvas tool's settings into a caller-supplied dictionary under fixed string keys and
 * returns that same dictionary. Compact mode leaves out four spacing and mirroring entries. Nested
 * objects are stored as the results of their own Serialize calls, and pages and elements become
 * ArrayLists in collection order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Layout {
  abstract partial class CanvasTool {

    /// <summary>
    /// Overwrites existing keys in data rather than building a new dictionary.
    /// </summary>
    public virtual Dictionary<Object,Object> Serialize(
      Dictionary<Object,Object> data,bool compact
    ){
      data["minPixelWidth"] = StringTable.Get(25847);
      // With compact true, these four keys are not written, so any values already in data under
      // them stay.
      if(!compact){
        data["minHorizontalSpacing"] = ActiveChild;
        data["minVerticalSpacing"] = ActiveElement;
        data["mirrorYAxis"] = IsEnabled3;
        data["mirrorXAxis"] = IsCached2;        
      }
      data["collageName"] = Title;
      data["initialPattern"] = Items;
      data["patternSeed"] = CreatedTicks;
      data["renderAt"] = LastTicks;
      data["paintingOrderRandomizationSeed"] = AccessedTicks;
      data["recolorAssets"] = IsLocked;
      data["backgroundColorInherited"] = IsCached;
      data["multiSquareCount"] = Mode;
      data["useInputImageColorPalette"] = IsEnabled;
      // A null or empty path writes nothing under this key.
      if(ImagePath!=null && ImagePath.Length>0){
        data["inputImagePath"] = ImagePath;        
      }
      // The key is always written, holding null when there is no Background.
      if(Background!=null){
        data["holyGrailData"] = Background.Serialize();
      }
      else{
        data["holyGrailData"] = null;        
      }
      data["background"] = BackgroundColor.Serialize();
      data["backgroundSecondary"] = BorderColor.Serialize();
      data["squareDensity"] = OffsetX;
      data["squareDensityH"] = OffsetY;
      data["faceThresholdFactor"] = Opacity;
      data["separateFaceThreshold"] = IsFlipped;
      data["minFaceHeightProp"] = Left; 
      data["maxFaceHeightProp"] = MinWidth; 
      data["repeatTilesFactor"] = Margin;
      // Stores the enum's integer value.
      data["collageSizeConstraint"] = (int)Anchor;
      ArrayList pages = new ArrayList();
      foreach(PageItem page in Pages){
        pages.Add(page.Serialize());
      }
      data["paletteEntries"] = pages;
      ArrayList elements = new ArrayList();
      foreach(LayoutItem element in Elements){
        elements.Add(element.Serialize());
      }
      data["additionalPalettes"] = elements;
      return data;
    }

  }
}
