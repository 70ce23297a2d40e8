/*
 * HTTP methods as numbered values, with Unknown last at 5.
 */
namespace Obvoto.BaseClasses.HttpServer
{
    public enum RequestType
    {
        GET = 0,
        POST = 1,
        PUT = 2,
        DELETE = 3,
        OPTIONS = 4,
        Unknown = 5,
    }
}
