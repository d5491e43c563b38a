/*
 * Attribute whose MatchName holds the database column name that a member is matched to.
 */
using System;
using System.ComponentModel;

namespace SqliteDAO.Model
{
    public class PropertyMappingAttribute : Attribute
    {
        public PropertyMappingAttribute()
        {
        }

        [Description("Match Database Column Name")]
        [DefaultValue("")]
        public string MatchName { get; set; }
    }
}
