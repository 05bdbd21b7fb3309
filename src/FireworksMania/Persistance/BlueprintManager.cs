/*
 * Saves the active SaveableEntity components under FireworksManager that report IsValidForSaving
 * into a JSON blueprint file. It also loads such a file back by destroying current entities with
 * matching ids, spawning fresh ones and restoring their state. Save and load share one _isBusy
 * flag, so a request made while either is running returns without doing anything. Both paths raise
 * OnBeginProgress, a series of OnProgress values ending at 1, and then OnEndProgress, while one
 * shared spawn effect instance travels from entity to entity. File reads and writes go through
 * PersistenceService on the thread pool; capture, spawning and tweening stay on the main thread
 * and yield periodically.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using FireworksMania.Common;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Persistence;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace FireworksMania.Persistance
{
    public class BlueprintManager : MonoBehaviour
    {
        /// <summary>
        /// Static events shared by all instances. OnBeginProgress and OnEndProgress bracket each
        /// save or load that passes its busy check, and OnEndProgress is raised from a finally
        /// block even on failure or cancellation.
        /// </summary>
        public static Action OnBeginProgress;
        public static Action OnEndProgress;
        /// <summary>
        /// Receives fractions from 0 to 1. The load phases pass isLongerLoading true when the
        /// blueprint exceeds the boosting limit, while every save call passes false.
        /// </summary>
        public static Action<BlueprintProgressEventArgs> OnProgress;

        [SerializeField]
        private GameObject _spawnEffectPrefab;
        /// <summary>
        /// Created once in Awake from the prefab and reused by both capture and load. It is shown
        /// only while an entity away from the origin is being visited.
        /// </summary>
        private GameObject _spawnEffectInstance;

        [SerializeField]
        private EntityDefinitionDatabase _entityDefinitionDatabase;

        /// <summary>
        /// Checked and set before the first await on the main thread, so two overlapping requests
        /// cannot both pass it.
        /// </summary>
        private bool _isBusy;
        private IPersistenceService _persistenceService = new PersistenceService();
        private string _blueprintQuickSavePath = string.Empty;
        private string _blueprintFolderPath = string.Empty;
        /// <summary>
        /// Cached origin and identity rotation, used as the spawn pose before RestoreState moves
        /// each entity into place.
        /// </summary>
        private Vector3 _zeroVector3 = Vector3.zero;
        private Quaternion _identityQuaternion = Quaternion.identity;
        /// <summary>
        /// Above this entity count, loading yields only at every 1000th index and spawns without
        /// animation. Example: 1500 entities yield at indexes 0 and 1000, while 800 entities yield
        /// at every index.
        /// </summary>
        private int _blueprintLoadingLimitBeforeBoosting = 1000;

        private void Awake()
        {
            // Blueprints live in a Blueprints folder under Unity's persistent data path, and quick
            // save uses a fixed file name inside it.
            _blueprintFolderPath = Application.persistentDataPath + "/Blueprints/";
            _blueprintQuickSavePath = _blueprintFolderPath + "/quicksave.json";

            if (_entityDefinitionDatabase == null)
            {
                Debug.LogError("Missing reference to EntityDatabase - this will turn out bad! (Scene: " + SceneLoadingManager.Instance.GetCurrentSceneName() + ")", this);
            }

            if (_spawnEffectPrefab == null)
            {
                Debug.LogError("Missing spawn effect", this);
            }

            // The same effect instance is used for both saving and loading blueprints
            _spawnEffectInstance = Instantiate(_spawnEffectPrefab);
            // Kept inactive until a capture or load places it at an entity.
            _spawnEffectInstance.SetActive(false);
        }

        /// <summary>
        /// Returns default when the file does not exist, because LoadFromFile returns default for a
        /// missing file.
        /// </summary>
        public async UniTask<SaveableBlueprintData> LoadBlueprintDataAsync(string blueprintFilePath, CancellationToken token)
        {
            return await _persistenceService.LoadFromFileAsync<SaveableBlueprintData>(blueprintFilePath, token);
        }

        /// <summary>
        /// Deserializes the same blueprint file into the metadata type; by default Json.NET ignores
        /// JSON members that this type lacks.
        /// </summary>
        public async UniTask<SaveableBlueprintMetaData> LoadBlueprintMetaDataAsync(string blueprintFilePath, CancellationToken token)
        {
            return await _persistenceService.LoadFromFileAsync<SaveableBlueprintMetaData>(blueprintFilePath, token);
        }

        /// <summary>
        /// Returns silently for an empty path, a missing file or a call made while busy. Otherwise
        /// it reports 0.01, waits 450 ms, reads the file off the main thread, hands the data to
        /// LoadBlueprintAsync and finishes at 1. Cancellation reaches the caller only after the
        /// finally has cleared the busy flag.
        /// </summary>
        public async UniTask LoadAndSpawnAsync(string blueprintFilePath, Transform spawnEffectStartEndPositionTransform, CancellationToken token)
        {
            if (string.IsNullOrEmpty(blueprintFilePath) || _isBusy || !File.Exists(blueprintFilePath))
            {
                return;
            }

            _isBusy = true;

            try
            {
                OnBeginProgress?.Invoke();

                NotifyOnProgressChanged(0.01f, false);
                // This delay is not tied to the token, so cancellation during it is noticed only
                // by the check on the next line.
                await UniTask.Delay(450, false, PlayerLoopTiming.Update);
                token.ThrowIfCancellationRequested();
                var blueprintData = await _persistenceService.LoadFromFileAsync<SaveableBlueprintData>(blueprintFilePath, token);

                token.ThrowIfCancellationRequested();
                // LoadBlueprintAsync logs and swallows failures other than cancellation, so
                // reaching the next line does not mean every entity loaded.
                await LoadBlueprintAsync(blueprintData, spawnEffectStartEndPositionTransform, token);

                token.ThrowIfCancellationRequested();

                NotifyOnProgressChanged(1f, false);
                await UniTask.Delay(450, false, PlayerLoopTiming.Update);
                token.ThrowIfCancellationRequested();
            }
            finally
            {
                // Runs after success, error or cancellation, so each begin event gets its end
                // event and later saves or loads are not blocked.
                OnEndProgress?.Invoke();

                _isBusy = false;
            }
        }

        /// <summary>
        /// This can be invoked by UI or by Quicksave C# Method.
        /// </summary>
        private async UniTask SaveAllAsync(string blueprintFilePath, CancellationToken token)
        {
            if (_isBusy)
            {
                return;
            }

            try
            {
                _isBusy = true;

                OnBeginProgress?.Invoke();

                NotifyOnProgressChanged(0.01f, false);
                // Unlike the load path, these delays take the token, so a cancellation during them
                // throws and is logged by the catch below.
                await UniTask.Delay(450, false, PlayerLoopTiming.Update, token);
                token.ThrowIfCancellationRequested();

                // GetComponentsInChildren without includeInactive returns only active components,
                // so inactive entities are left out of the blueprint.
                var allSaveableEntities = FireworksManager.Instance.GetComponentsInChildren<SaveableEntity>();
                token.ThrowIfCancellationRequested();

                // Capture fills progress up to about 0.8, and the write that follows is reported
                // as 0.9.
                var bluePrintData = await ConvertToSerializableBlueprintDataAsync(allSaveableEntities, token);
                token.ThrowIfCancellationRequested();

                NotifyOnProgressChanged(0.9f, false);

                // Serialization and writing run on the thread pool. If they fail, the backup is
                // skipped and control goes to the catch.
                await _persistenceService.SaveToFileAsync(bluePrintData, blueprintFilePath, token);

                // Copies the file just written, so every save that gets this far also leaves a
                // timestamped copy.
                CreateBackup(blueprintFilePath);

                await UniTask.Delay(250, false, PlayerLoopTiming.Update, token);
            }
            catch (Exception e)
            {
                // Every exception, cancellation included, is logged and swallowed here, so callers
                // of SaveAsAsync and QuickSave never see a save failure.
                Debug.LogException(e);
            }
            finally
            {
                NotifyOnProgressChanged(1f, false);
                // This closing delay takes no token, so even a cancelled save keeps the busy flag
                // set for another 450 ms.
                await UniTask.Delay(450, false, PlayerLoopTiming.Update);

                _isBusy = false;

                OnEndProgress?.Invoke();
            }
        }

        /// <summary>
        /// Copies the saved file into a Backups folder beside it, named Backup_ plus a local
        /// timestamp with second resolution plus the original file name. File.Copy does not
        /// overwrite, so a second save of the same file within one second throws here, and
        /// SaveAllAsync logs it.
        /// </summary>
        private void CreateBackup(string blueprintFilePath)
        {
            string backupFileName = "Backup_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "_" + Path.GetFileName(blueprintFilePath);
            string backupFolderPath = Path.Combine(Path.GetDirectoryName(blueprintFilePath), "Backups");

            if (!Directory.Exists(backupFolderPath))
            {
                Directory.CreateDirectory(backupFolderPath);
            }

            File.Copy(blueprintFilePath, Path.Combine(backupFolderPath, backupFileName));
        }

        /// <summary>
        /// The path is the blueprint folder plus the given name plus .json, with the name used as
        /// given. An existing file of that name is overwritten by File.WriteAllText.
        /// </summary>
        public async UniTask SaveAsAsync(string blueprintname, CancellationToken token)
        {
            if (_isBusy)
            {
                return;
            }

            await SaveAllAsync(_blueprintFolderPath + "/" + blueprintname + ".json", token);
        }

        /// <summary>
        /// Returns without error if the file is missing, and leaves the backups made for this file
        /// in the Backups folder.
        /// </summary>
        public void Delete(string blueprintfilePath)
        {
            if (File.Exists(blueprintfilePath))
            {
                File.Delete(blueprintfilePath);
            }
        }

        /// <summary>
        /// async void, so the caller cannot await it. SaveAllAsync catches its own exceptions, so
        /// none surface here.
        /// </summary>
        public async void QuickSave(CancellationToken token)
        {
            if (_isBusy)
            {
                return;
            }

            await SaveAllAsync(_blueprintQuickSavePath, token);
        }

        /// <summary>
        /// Loads the fixed quick-save path; completion is visible only through OnEndProgress, since
        /// nothing awaits this method.
        /// </summary>
        public async void QuickLoad(Transform spawnEffectStartEndPositionTransform, CancellationToken token)
        {
            if (_isBusy)
            {
                return;
            }

            await LoadAndSpawnAsync(_blueprintQuickSavePath, spawnEffectStartEndPositionTransform, token);
        }

        /// <summary>
        /// Runs on the thread pool and returns to the main thread, creating the folder on first
        /// use. Directory.GetFiles is not recursive, so files in the Backups subfolder are not
        /// listed, but every top-level file, the quick save included, is.
        /// </summary>
        public async UniTask<string[]> GetBlueprintFilePathsAsync(CancellationToken token)
        {
            string[] result = null;
            await UniTask.RunOnThreadPool(() =>
            {
                if (!Directory.Exists(_blueprintFolderPath))
                {
                    Directory.CreateDirectory(_blueprintFolderPath);
                }
                result = Directory.GetFiles(_blueprintFolderPath);
            }, true, token);

            return result;
        }

        /// <summary>
        /// Walks the array in order, spreading 0.8 of progress evenly over it and capturing each
        /// valid entity. Meanwhile it flies the spawn effect to the first entity and jumps it to
        /// each later one. With 40 entities each step adds 0.02, reaching 0.8. A single entity's
        /// failure is logged and skipped, and metadata is filled in after the loop.
        /// </summary>
        private async UniTask<SaveableBlueprintData> ConvertToSerializableBlueprintDataAsync(SaveableEntity[] allSaveableEntities, CancellationToken token)
        {
            var bluePrintData = new SaveableBlueprintData();
            var savableEntityData = new List<SaveableEntityData>();

            float progressDeltaForCapturingEntities = 0.8f / allSaveableEntities.Count();
            float currentProgress = 0;

            for (int i = 0; i < allSaveableEntities.Length; i++)
            {
                var saveableEntity = allSaveableEntities[i];
                try
                {
                    // Incremented before any skip or failure, so the capture phase still ends near
                    // 0.8.
                    currentProgress += progressDeltaForCapturingEntities;
                    NotifyOnProgressChanged(currentProgress, false);

                    // Note: In some very rare cases i got a case where a SaveableEntity had lost its GameObject & transform reference (probably catched by something
                    // else - which wouldnt make sense / have them incorrectly cleanedup) - at least we can FORSURE skip these entities here so we avoid cascase errors when there no
                    // references etc.
                    if (saveableEntity == null || saveableEntity.gameObject == null)
                    {
                        Debug.LogWarning("Skipping CaptureState for Entity '" + saveableEntity?.EntityInstanceId + "' (" + saveableEntity?.EntityDefinition.Id + ")");
                        continue;
                    }

                    // Entities that are not valid for saving are not captured but are still
                    // visited by the spawn effect below.
                    if (saveableEntity.IsValidForSaving)
                    {
                        SaveableEntityData saveableData = saveableEntity.CaptureState();

                        savableEntityData.Add(saveableData);
                    }
                    
                    // An entity at the origin hides the effect instead of pulling it there.
                    if (saveableEntity.transform.position != Vector3.zero)
                    {
                        _spawnEffectInstance.SetActive(true);
                        // Only index 0 gets the grow-and-fly intro; if entity 0 is at the origin,
                        // later entities move the effect without that intro.
                        if (i == 0)
                        {
                            _spawnEffectInstance.transform.localScale = Vector3.zero;
                            // Capture uses a 0.3 scale and a 0.5 s flight, where loading uses
                            // scale 1 and a 1 s flight.
                            await _spawnEffectInstance.transform.DOScale(0.3f, UnityEngine.Random.Range(0.1f, 0.2f)).WithCancellation(token);
                            await _spawnEffectInstance.transform.DOMove(saveableEntity.transform.position, 0.5f).WithCancellation(token);
                        }
                        else
                        {
                            _spawnEffectInstance.transform.position = saveableEntity.transform.position;
                        }
                    }
                    else
                    {
                        _spawnEffectInstance.SetActive(false);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(string.Format("Entity '{0}' failed to capture state blueprint load! Exception: '{1}'", saveableEntity.EntityInstanceId, e));
                }

                // Yields at indexes 0, 10, 20 and so on. This sits outside the try, so a
                // cancellation here ends the capture and reaches SaveAllAsync's catch.
                if (i % 10 == 0)
                {
                    await UniTask.Yield(token);
                }
            }

            // The player's Steam name is used as author; in the editor or without Steam it stays "Unknown"
            bluePrintData.Author = Application.isEditor || !SteamManager.Initialized ? "Unknown" : SteamFriends.GetPersonaName();
            bluePrintData.GameVersion = Application.version;
            bluePrintData.Map = SceneLoadingManager.Instance.GetCurrentSceneName();
            // Counts captured entities, not every entity visited.
            bluePrintData.Description = $"Amazing show, containing {savableEntityData.Count} items!";
            bluePrintData.ModifiedUtc = DateTime.UtcNow;

            bluePrintData.Entities = savableEntityData;

            // Hidden again before the file is written.
            _spawnEffectInstance.SetActive(false);

            await UniTask.Yield(token);
            return bluePrintData;
        }

        /// <summary>
        /// Passes the folder path to Application.OpenURL; the folder is not created here.
        /// </summary>
        public void OpenBlueprintsFolder()
        {
            Application.OpenURL(_blueprintFolderPath);
        }

        /// <summary>
        /// Runs three passes between the start-loading and completed-loading messages. First it
        /// destroys current entities whose ids appear in the blueprint (0.2 of progress), then
        /// spawns and restores each entry (0.6), then calls PostActivate on loaded entities (0.2).
        /// With 4 entities the steps are 0.05, 0.15 and 0.05. Cancellation from the token is
        /// rethrown; any other exception outside the per-entity catch is logged and ends the load.
        /// </summary>
        private async UniTask LoadBlueprintAsync(SaveableBlueprintData blueprintDataToLoad, Transform spawnEffectStartEndPositionTransform, CancellationToken token)
        {
            try
            {
                Messenger.Broadcast(new MessengerEventBlueprintStartLoading());

                // ToDictionary throws on duplicate instance ids among existing entities; the
                // general catch logs that, and the load ends before anything is destroyed.
                var allExistingSaveableEntitiesAsDictionary = FireworksManager.Instance.GetComponentsInChildren<SaveableEntity>().ToDictionary(x => x.EntityInstanceId, x => x);
                var allLoadedEntities = new List<SaveableEntity>();
                var entitiesToLoadAsList = blueprintDataToLoad.Entities.ToList();

                // With zero entities the per-entity deltas below become infinite, but every loop
                // then runs zero times.
                int entityCountToLoad = entitiesToLoadAsList.Count();

                bool isLongerLoading = entityCountToLoad > _blueprintLoadingLimitBeforeBoosting;
                int yieldInterval = isLongerLoading ? _blueprintLoadingLimitBeforeBoosting : 1;
                // Spawn animation is used only when yielding after every entity, that is, for at
                // most 1000 entities.
                bool shouldAnimate = yieldInterval == 1;

                // Load progress restarts from 0 rather than continuing from the 0.01 already
                // reported.
                float progressDestroyingExistingEntities = 0.2f / entityCountToLoad;
                float currentProgress = 0f;

                // We destroy exisiting ones first to avoid overlaps (since we reuse instances if they already exist)
                foreach (var entityToLoadData in blueprintDataToLoad.Entities)
                {
                    if (allExistingSaveableEntitiesAsDictionary.TryGetValue(entityToLoadData.EntityInstanceId, out var existing))
                    {
                        allExistingSaveableEntitiesAsDictionary.Remove(entityToLoadData.EntityInstanceId);
                        // Unity destroys the object at the end of the frame, not immediately.
                        Destroy(existing.gameObject);
                    }

                    // Advances for each blueprint entry, whether or not a match was destroyed.
                    currentProgress += progressDestroyingExistingEntities;
                    NotifyOnProgressChanged(currentProgress, isLongerLoading);
                }

                // The effect starts 3 units in front of the given transform, the same point it
                // returns to after spawning.
                _spawnEffectInstance.transform.position = spawnEffectStartEndPositionTransform.position + spawnEffectStartEndPositionTransform.forward * 3f;

                float progressInstantiatingEntities = 0.6f / entityCountToLoad;
                for (int i = 0; i < blueprintDataToLoad.Entities.Count(); i++)
                {
                    var entityToLoadData = entitiesToLoadAsList[i];
                    try
                    {
                        // A cancellation thrown here is caught by the per-entity catch and logged
                        // like any failure. The loop stops only at the next NextFrame(token) call,
                        // which with boosting can be up to 1000 entities later.
                        token.ThrowIfCancellationRequested();

                        if (!allExistingSaveableEntitiesAsDictionary.TryGetValue(entityToLoadData.EntityInstanceId, out var entityInstance))
                        {
                            var entityDefinition = _entityDefinitionDatabase.GetEntityDefinition(entityToLoadData.EntityDefinitionId);

                            // since this could turn out to be a fireworkprojectile, we first spawning at zero - and then taking its saveable entity - and then restore its state.
                            var spawnedGameObject = FireworksManager.Instance.Spawn(entityDefinition.PrefabGameObject, _zeroVector3, _identityQuaternion, shouldAnimate);

                            // If the prefab has no SaveableEntity, this is null and RestoreState
                            // below throws, so the entity is logged as failed.
                            entityInstance = spawnedGameObject.GetComponent<SaveableEntity>();
                        }

                        // Note: For Projectile Entities this should always happen before the first fire method, otherwise they would fire with e.g. default projectile speed attribute
                        entityInstance.RestoreState(entityToLoadData);

                        // Only entities whose restore succeeded are collected, so failed ones get
                        // no PostActivate.
                        allLoadedEntities.Add(entityInstance);

                        if (entityInstance.transform.position != Vector3.zero)
                        {
                            _spawnEffectInstance.SetActive(true);
                            // As in capture, only index 0 gets the intro flight.
                            if (i == 0)
                            {
                                _spawnEffectInstance.transform.localScale = Vector3.zero;
                                await _spawnEffectInstance.transform.DOScale(1, UnityEngine.Random.Range(0.1f, 0.2f)).WithCancellation(token);
                                await _spawnEffectInstance.transform.DOMove(entityInstance.transform.position, 1f).WithCancellation(token);
                            }
                            else
                            {
                                _spawnEffectInstance.transform.position = entityInstance.transform.position;
                            }
                        }
                        else
                        {
                            _spawnEffectInstance.SetActive(false);
                        }


                        // Added only on success, so each failed entity leaves the spawn phase
                        // short of its 0.6 share.
                        currentProgress += progressInstantiatingEntities;
                        NotifyOnProgressChanged(currentProgress, isLongerLoading);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(string.Format("Entity '{0}' failed during blueprint load! Exception: '{1}'", entityToLoadData.EntityInstanceId, e));
                    }

                    // Boost loading (blueprint loading time depending on count and fireworks effects taken into account (bool is a bit hacky here, but would work fine for now)
                    if (i % yieldInterval == 0)
                    {
                        await UniTask.NextFrame(token);
                    }
                }

                _spawnEffectInstance.SetActive(true);
                // The effect flies back to the start point and shrinks to zero before it is
                // hidden.
                await _spawnEffectInstance.transform.DOMove(spawnEffectStartEndPositionTransform.position + spawnEffectStartEndPositionTransform.forward * 3f, 1f).WithCancellation(token);
                await _spawnEffectInstance.transform.DOScale(0, UnityEngine.Random.Range(0.1f, 0.2f)).WithCancellation(token);

                _spawnEffectInstance.SetActive(false);
                // One more frame passes after spawning before any PostActivate runs.
                await UniTask.NextFrame(token);

                float progressActivatingEntities = 0.2f / entityCountToLoad;

                // Duplicate instance ids among the loaded entities make this throw; that skips the
                // whole activation pass and is logged by the general catch.
                var allLoadedEntitiesAsDictionary = allLoadedEntities.ToDictionary(x => x.EntityInstanceId, x => x);

                for (int i = 0; i < allLoadedEntities.Count(); i++)
                {
                    token.ThrowIfCancellationRequested();
                    var loadedEntity = allLoadedEntities[i];

                    // Unity's overloaded == reports destroyed objects as null, so entities
                    // destroyed since spawning are skipped here.
                    if (loadedEntity == null)
                    {
                        Debug.LogError("SaveableEntity was null (Maybe it was catched by the ObjectCatcher and destroyed?). EntityDefinition Id: '" + loadedEntity?.EntityDefinition.Id + "'  EntityInstanceId: '" + loadedEntity?.EntityInstanceId + "'");
                        continue;
                    }

                    // GetComponent returns only the first ISaveablePostActivatedComponent on the
                    // entity's own GameObject.
                    var postActivatedInterface = loadedEntity.gameObject.GetComponent<ISaveablePostActivatedComponent>();
                    if (postActivatedInterface != null)
                    {
                        // Receives every loaded entity, keyed by instance id.
                        postActivatedInterface.PostActivate(allLoadedEntitiesAsDictionary);

                        // The yield check sits inside this branch, so entities without the
                        // component never cause a frame wait.
                        if (i % yieldInterval == 0)
                        {
                            await UniTask.NextFrame(token);
                        }
                    }

                    // Clamped so float rounding in the three summed shares cannot report more than
                    // 1.
                    currentProgress = Mathf.Clamp(currentProgress + progressActivatingEntities, 0, 1f);
                    NotifyOnProgressChanged(currentProgress, isLongerLoading);
                }
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == token)
            {
                throw;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                // Sent on every exit path, pairing with the start message broadcast at the top.
                Messenger.Broadcast(new MessengerEventBlueprintCompletedLoading());
            }
        }

        /// <summary>
        /// Wraps the value and flag in a new struct; nothing happens when no listener is attached.
        /// </summary>
        private void NotifyOnProgressChanged(float value, bool isLongerLoading)
        {
            OnProgress?.Invoke(new BlueprintProgressEventArgs(value, isLongerLoading));
        }
    }
}
