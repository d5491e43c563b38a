/*
 * Declares an empty class with no fields, properties or behavior.
 */
namespace SqliteDAO.Model.AppDataModel
{
    public class WhatsAppModel
    {
    }
}
