// Namespaces that files import though nothing of them is used: Video (RoundResultsUi) and
// PhotonChatCommon (LocalPlayWebGameManager_Network).
namespace Video
{
}

namespace PhotonChatCommon
{
}
