/*
 * Lists the three outcomes of adding a feed to the user's podcasts.
 */
namespace PodcastSearch {
    enum AddResult{
        AddedOK,
        AlreadyPresent,
        SomethingWentWrong
    }
}
