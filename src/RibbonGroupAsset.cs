using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace USHistoryFlashcards
{
    public partial class RibbonGroupAsset : UserControl
    {
        public RibbonGroupAsset()
        {
            InitializeComponent();

            // The designer and the element of each command are looked up under their own keys;
            // where those differ from the keys the view declares, they name the same two commands.
            if (!Resources.Contains(h.av.ari(5522)))
            {
                Resources.Add(h.av.ari(5522), Resources[h.av.ari(5482)]);
            }
            if (!Resources.Contains(h.av.ari(5596)))
            {
                Resources.Add(h.av.ari(5596), Resources[h.av.ari(5562)]);
            }
        }
        
        /// <summary>
        /// Both delete and fit commands get the same designer and element, so they always act on
        /// the current selection.
        /// </summary>
        public void OnDesignerSelectedElement
            (CardFaceDesigner designer, FrameworkElement element)
        {
            (Resources[h.av.ari(5482)] as DeleteAssetCommand).Designer = designer;
            (Resources[h.av.ari(5522)] as DeleteAssetCommand).Element = element;
            (Resources[h.av.ari(5562)] as FitAssetCommand).Designer = designer;
            (Resources[h.av.ari(5596)] as FitAssetCommand).Element = element;
            // A null element means nothing is selected, so the whole asset group is hidden.
            LayoutRoot.Visibility = element == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
