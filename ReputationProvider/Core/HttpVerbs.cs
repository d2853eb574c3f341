/*
 * HTTP methods a fetcher is built with; DataFetcherBase sends every value except Get as a POST.
 */
namespace ReputationProvider.Core
{
    public enum HttpVerbs { Delete, Get, Head, Options, Patch, Post, Put }
}
