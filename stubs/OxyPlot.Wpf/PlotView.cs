// Stands in for OxyPlot.Wpf's PlotView, which the package registry here does not serve: a control that shows its
// Model as a picture drawn by the served OxyPlot.SkiaSharp, and draws it again whenever the model is invalidated.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using OxyPlot.SkiaSharp;

namespace OxyPlot.Wpf;

public class PlotView : ContentControl, IPlotView
{
    public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
        nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, (view, e) => ((PlotView)view).Attach((PlotModel?)e.OldValue, (PlotModel?)e.NewValue)));

    private readonly Image image = new();
    private bool drawing;

    public PlotView()
    {
        Content = image;
        SizeChanged += (sender, e) => InvalidatePlot(false);
    }

    public PlotModel? Model
    {
        get => (PlotModel?)GetValue(ModelProperty);
        set => SetValue(ModelProperty, value);
    }

    public PlotModel? ActualModel => Model;

    Model? IView.ActualModel => Model;

    public IController? ActualController => null;

    public OxyRect ClientArea => new(0, 0, ActualWidth, ActualHeight);

    private void Attach(PlotModel? oldModel, PlotModel? newModel)
    {
        ((IPlotModel?)oldModel)?.AttachPlotView(null);
        ((IPlotModel?)newModel)?.AttachPlotView(this);
        InvalidatePlot(true);
    }

    // The wave equation invalidates from a worker thread: draw on this control's thread, once for all pending calls.
    public void InvalidatePlot(bool updateData = true)
    {
        lock (image)
        {
            if (drawing)
            {
                return;
            }
            drawing = true;
        }
        Dispatcher.BeginInvoke(Draw);
    }

    private void Draw()
    {
        lock (image)
        {
            drawing = false;
        }
        if (Model == null || ActualWidth < 1 || ActualHeight < 1)
        {
            return;
        }
        using var stream = new MemoryStream();
        lock (Model.SyncRoot)
        {
            new PngExporter { Width = (int)ActualWidth, Height = (int)ActualHeight }.Export(Model, stream);
        }
        stream.Position = 0;
        image.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
    }

    public void HideTracker()
    {
    }

    public void ShowTracker(TrackerHitResult trackerHitResult)
    {
    }

    public void HideZoomRectangle()
    {
    }

    public void ShowZoomRectangle(OxyRect rectangle)
    {
    }

    public void SetCursorType(CursorType cursorType)
    {
    }

    public void SetClipboardText(string text)
    {
    }
}
