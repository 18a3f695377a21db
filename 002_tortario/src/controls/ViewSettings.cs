/*
 * Holds the viewer's display settings as plain settable properties. The constructor fills in
 * defaults, so a new instance is usable without loading anything.
 */
using System;
using System.Windows.Media;
using Newtonsoft.Json;

namespace tortario.controls {
  public class ViewSettings {
    public float Brightness {
      get;set;
    }

    public float CameraRotation {
      get; set;
    }

    public float CameraObjectRotationX {
      get;set;
    }

    public float CameraObjectRotationY {
      get; set;
    }

    public float WireframeScale {
      get;set;
    }

    public Color BackgroundColor {
      get;set;
    }

    public Color ModelColor {
      get;set;
    }

    public DisplayMode DisplayMode {
      get;set;
    }

    public ViewGrid Grid {
      get; set;
    }

    public ViewSettings() {
      CameraRotation = 0;
      // Colors are parsed from hex strings; "#FFFFFF" gives opaque white for the model.
      BackgroundColor = (Color)ColorConverter.ConvertFromString("#27567A");
      ModelColor = (Color)ColorConverter.ConvertFromString("#FFFFFF");
      DisplayMode = DisplayMode.SolidEdge;
      WireframeScale = 1f;
      Brightness = 1f;
      // Both object rotations start at π/4, about 0.785 radians (45 degrees) each.
      CameraObjectRotationX = (float)Math.PI /4f;
      CameraObjectRotationY = (float)Math.PI /4f;
      Grid = new ViewGrid();
    }
  }
}
