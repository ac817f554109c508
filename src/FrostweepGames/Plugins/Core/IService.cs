/*
 * Service lifecycle in a fixed order: Init runs once after instantiation, Update runs each Unity
 * tick, and Dispose runs when the app ends.
 */
namespace FrostweepGames.Plugins.Core
{
    public interface IService
    {
        /// <summary>
        /// Must only be called once, upon the service being instantiated.
        /// </summary>
        void Init();
        /// <summary>
        /// Called every Unity tick. Use this to perform any tasks.
        /// </summary>
        void Update();

        /// <summary>
        /// Called if app ends
        /// </summary>
        void Dispose();
    }
}
