/*
 * Wraps a layer for display in a list and maps the layer's type to a background color: white for
 * drawing layers, yellow for 3D face layers and dark gray for all others. bgColor is computed on
 * each read and never raises PropertyChanged.
 */
using System.ComponentModel;

namespace StopMotionStudio.Painter
{
    public class CAPainterLayerItem : INotifyPropertyChanged
    {
        /// <summary>
        /// A public field, so replacing the layer does not notify bindings.
        /// </summary>
        public CAPainterLayer Layer;

        public CAPainterLayerItem(CAPainterLayer layer)
        {
            this.Layer = layer;
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            //call PropertyChanged event raiser
            if (PropertyChanged != null)
            {
                //trigger event PropertyChanged
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        public string bgColor
        {
            get
            {
                switch (this.Layer.GetPainterLayerType())
                {
                    case CAPainterLayer.CAPainterLayerType.Drawing:
                        return "#FFFFFF";
                    case CAPainterLayer.CAPainterLayerType.Face3D:
                        return "#f8d028";
                    default:
                        return "#333333";
                }
            }
        }

    }
}
