/*
 * Gives e-book access by reusing every HttpDocument operation; only the category passed to it
 * differs, AdHttpRequestURLManager.Book.
 */
using AdHttpCommLibrary.Communicate.Document;

namespace AdHttpCommLibrary.Communicate.iBook
{
    /// <summary>
    /// 手机电子书: 与文件相同的操作, 只针对电子书文件夹
    /// </summary>
    public class HttpiBook : HttpDocument
    {
        public HttpiBook(string ipAddressPort) : base(ipAddressPort, AdHttpRequestURLManager.Book)
        {
        }
    }
}
