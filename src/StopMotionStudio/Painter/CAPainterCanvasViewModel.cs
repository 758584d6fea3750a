/*
 * Holds the painter's current tool and the shared brush settings, and raises PropertyChanged so a
 * view can bind to them. One instance of each tool kind is created up front. SelectTool points the
 * Tool property at the matching instance, so each tool keeps its own settings across switches.
 * Setting Color, Alpha or Width stores the value, raises the notification, then pushes the value
 * into only the tools that use it. For example, Width goes to the paint, eraser, reveal and
 * conceal tools but not to fill.
 */
using Microsoft.Graphics.Canvas.Text;
using Microsoft.UI;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Windows.UI;

namespace StopMotionStudio.Painter;

public class CAPainterCanvasViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// The tool instances live as long as the view model does, and selecting a tool reuses the same
    /// object, so width, alpha and color written by the setters stay on it between selections.
    /// </summary>
    private readonly CATool _toolPaint = new() { Type = CATool.CAToolType.CAToolTypePaint };
    private readonly CATool _toolEraser = new() { Type = CATool.CAToolType.CAToolTypeEraser };
    private readonly CATool _toolZoom = new() { Type = CATool.CAToolType.CAToolTypeZoom };
    private readonly CATool _toolPan = new() { Type = CATool.CAToolType.CAToolTypePan };
    private readonly CATool _toolConceal = new() { Type = CATool.CAToolType.CAToolTypeConceal };
    private readonly CATool _toolReveal = new() { Type = CATool.CAToolType.CAToolTypeReveal };
    private readonly CATool _toolFill = new() { Type = CATool.CAToolType.CAToolTypeFill };
    private readonly CATool _toolSelection = new() { Type = CATool.CAToolType.CAToolTypeSelection };

    public void SelectTool(CATool.CAToolType toolType)
    {
        // An enum value without a case keeps the current Tool, but Tool is still reassigned, so
        // PropertyChanged still fires.
        var tool = toolType switch
        {
            CATool.CAToolType.CAToolTypePaint => _toolPaint,
            CATool.CAToolType.CAToolTypeEraser => _toolEraser,
            CATool.CAToolType.CAToolTypeZoom => _toolZoom,
            CATool.CAToolType.CAToolTypePan => _toolPan,
            CATool.CAToolType.CAToolTypeSelection => _toolSelection,
            CATool.CAToolType.CAToolTypeConceal => _toolConceal,
            CATool.CAToolType.CAToolTypeReveal => _toolReveal,
            CATool.CAToolType.CAToolTypeFill => _toolFill,
            _ => Tool
        };

        Tool = tool;
    }

    /// <summary>
    /// Starts as a plain CATool rather than one of the eight instances above, so the setters below
    /// do not reach it until SelectTool runs.
    /// </summary>
    private CATool _tool = new();
    public CATool Tool
    {
        get => _tool;
        set
        {
            _tool = value;
            OnPropertyChanged(nameof(Tool));
        }
    }

    /// <summary>
    /// These initial values are not copied into the tools; a tool only gets a setting once the
    /// matching setter runs.
    /// </summary>
    private Color _color = Colors.Red;
    public Color Color
    {
        get => _color;
        set
        {
            _color = value;
            OnPropertyChanged(nameof(Color));
            _toolPaint.color = value;
            _toolFill.color = value;
        }
    }

    private float _alpha = 1;
    public float Alpha
    {
        get => _alpha;
        set
        {
            _alpha = value;
            OnPropertyChanged(nameof(Alpha));
            _toolPaint.alpha = value;
            _toolReveal.alpha = value;
            _toolConceal.alpha = value;
        }
    }

    private int _width = 5;
    public int Width
    {
        get => _width;
        set
        {
            _width = value;
            OnPropertyChanged(nameof(Width));
            _toolPaint.width = value;
            _toolEraser.width = value;
            _toolReveal.width = value;
            _toolConceal.width = value;
        }
    }
}
