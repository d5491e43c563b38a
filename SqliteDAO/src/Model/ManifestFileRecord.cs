/*
 * Declares an internal class that has no fields, properties or methods.
 */
namespace SqliteDAO.Model
{
    class ManifestFileRecord
    {
    }
}
