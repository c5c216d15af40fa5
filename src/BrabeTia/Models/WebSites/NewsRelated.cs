/*
 * Links one news item by NewsKey to a related record given by key, Guid and name, with a relation
 * type and sort order.
 */
namespace BrabeTia.Models.WebSites
{
    public class NewsRelated
    {
        public int NewsKey { get; set; }
        public int NewsRelatedKey { get; set; }
        public Guid RelationId { get; set; }
        public int RelationKey { get; set; }
        public string RelationName { get; set; }
        public int SortBy { get; set; }
    
        public int RelationType { get; set; }
    }
}
