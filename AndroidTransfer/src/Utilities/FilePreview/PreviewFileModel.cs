/*
 * Holds one queued preview request: the HTTP communicator that downloads the file, the file model
 * handed to its Export, a tips control and the display name.
 */
using AdHttpCommLibrary.Communicate;
using AndroidTransfer.View.CustomControl;

namespace AndroidTransfer.Utilities.FilePreview
{
    public class PreviewFileModel
    {
	    public BaseHttpCommunicate httpCommunicate
	    {
		    get;
		    set;
	    }

	    public object fileModel
	    {
		    get;
		    set;
	    }

	    public TipsControl tipControl
	    {
		    get;
		    set;
	    }

	    public string fileName
	    {
		    get;
		    set;
	    }
    }
}
