using System.DirectoryServices;

namespace telsaTia.ADExtractor.Core
{
    public interface ISearchResultExporter<T>
    {
        void Export(QueryInformation query, SearchResultCollection searchResults, T configuration);
    }
}
