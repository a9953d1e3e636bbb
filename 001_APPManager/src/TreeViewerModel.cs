using System.Collections.ObjectModel;

namespace APPManager
{
    /// <summary>The check tree of InvestGroupModifyWindow's account and product tabs (bound as Trees).</summary>
    public class TreeViewerModel
    {
        private readonly ObservableCollection<Treenotes> trees = new ObservableCollection<Treenotes>();

        public ObservableCollection<Treenotes> Trees
        {
            get { return trees; }
        }
    }
}
