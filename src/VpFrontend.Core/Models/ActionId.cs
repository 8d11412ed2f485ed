/*
 * Lists the frontend actions: up/down navigation, play, four numbered media actions, favorites and
 * exit.
 */
namespace VpFrontend.Core.Models;

public enum ActionId
{
    FrontendNavigateUp,
    FrontendNavigateDown,
    FrontendPlay,
    FrontendMedia1,
    FrontendMedia2,
    FrontendMedia3,
    FrontendMedia4,
    FrontendFavorites,
    FrontendExit
}
