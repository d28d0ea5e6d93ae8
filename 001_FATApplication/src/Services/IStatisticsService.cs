namespace FAT.Application.Services
{
    /// <summary>
    /// Periodic usage statistics; started when the main view model loads, stopped on close.
    /// </summary>
    public interface IStatisticsService
    {
        void Start();

        void Stop();
    }
}
