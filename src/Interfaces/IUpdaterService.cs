/*
 * Contract for checking whether an update is needed, starting the updater and reporting the
 * version.
 */
using System.Threading.Tasks;

namespace CalriTia.Interfaces;

public interface IUpdaterService
{
    public Task<bool> NeedUpdate();

    public void StartUpdater();

    public string GetVersion();
}
