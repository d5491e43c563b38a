using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("IPhoneConnector.Tests")]
