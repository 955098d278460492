/*
 * Plays tyre skid and rolling sounds for the parent Car, picking clips from the material data
 * provider by the material index that each wheel reports through its user data. Enabling finds the
 * car and the provider's singleton, sizes one rolling-source slot and one flag per material, and
 * creates a single looping skid source; disabling destroys every source that was created. Each
 * UpdateHandler call first marks which materials have a rolling wheel and finds the strongest skid
 * on a Solid surface. It then drives the one skid source, and creates on first use, plays or
 * silences one rolling source per material.
 */
using UnityEngine;

[AddComponentMenu("Car/CarTyreSound")]
public class CarTyreSound : PELVALIXBaseScript
{
    /// <summary>
    /// When assigned, this clip is used instead of the material's skid clip whenever the skid clip
    /// is chosen for a Solid-surface skid.
    /// </summary>
    public AudioClip customAsphaltSkidAudioClip;

    public float skidVolume = 1f;
    public float rollVolume = 1f;
    public AudioSource audioPrefab;

    private PelvaLix.Car m_car;
    private AudioSource m_skidAudioSource;
    private AudioSource[] m_rollAudioSources;
    private PELVALIXMaterialDataProvider m_materialDataProvider;
    private bool[] m_rollAudioFlags;

    /// <summary>
    /// Material whose skid clip is currently loaded; -1 forces the clip to be set again on the next
    /// skid.
    /// </summary>
    private int m_prevSkidMaterialIndex = -1;
    private float m_sTime;
    private float m_prefabVolume;

    protected override bool OnEnableHandler()
    {
        if (!m_car)
        {
            m_car = GetComponentInParent<PelvaLix.Car>();
            if (!m_car)
            {
                return false;
            }
        }
    
        if (!PELVALIXMaterialDataProvider.instance)
        {
            return false;
        }

        m_materialDataProvider = PELVALIXMaterialDataProvider.instance;

        // Both arrays are indexed by the material index read from wheel user data, so every such
        // index must be below totalMaterialDataCount.
        m_rollAudioSources = new AudioSource[m_materialDataProvider.totalMaterialDataCount];
        m_rollAudioFlags = new bool[m_materialDataProvider.totalMaterialDataCount];

        m_prevSkidMaterialIndex = -1;
        // The prefab's own volume is kept as a multiplier because the per-frame volume writes
        // below would otherwise replace it.
        m_prefabVolume = audioPrefab ? audioPrefab.volume : 1;

        m_skidAudioSource = CarUtils.AddAudioSource("Skid", transform, audioPrefab, null, true);

        return true;
    }

    protected override void OnDisableHandler()
    {
        CarUtils.DestroyAudioSource(ref m_skidAudioSource);
        if (m_rollAudioSources != null)
        {
            for (int i = 0; i < m_rollAudioSources.Length; i++)
            {
                CarUtils.DestroyAudioSource(ref m_rollAudioSources[i]);
            }
        }

        m_rollAudioSources = null;
        m_rollAudioFlags = null;
        m_materialDataProvider = null;
    }

    protected override void UpdateHandler(float dt)
    {
        // m_sTime loops over about 0.15 s, so skidTimeEcxess ramps from 0.6 to about 1.1 (0.15 *
        // 3.333 + 0.6) and gives the skid volume a repeating pulse.
        m_sTime += dt;
        if (m_sTime > 0.15f)
        {
            m_sTime = 0;
        }

        int bestSkidMaterialIndex = -1;
        float skidTimeEcxess = m_sTime * 3.333f + 0.6f;

        float skidVol = 0;
        // Rolling volume grows linearly with speed and is full from 20 m/s; below 0.2 m/s (0.01
        // after scaling) no material is marked as rolling.
        float speedForRoll = Mathf.Clamp01(m_car.speedMPS * 0.05f);
        bool wheelForRoll = speedForRoll > 0.01f;

        // Flags are cleared every frame, so a material with no wheel on it this frame is silenced
        // in the rolling loop below.
        for (int i = 0, size = m_rollAudioFlags.Length; i < size; i++)
        {
            m_rollAudioFlags[i] = false;
        }

        bool asphaltSkid = false;
        int iCount = PelvaLix.Car.maxNumberOfWheels;
        for (int i = 0; i < iCount; i++)
        {
            var wheel = m_car.GetWheel((PelvaLix.WheelIndex) i);
            if (!wheel.enabled)
            {
                continue;
            }

            int matIndex;
            if (wheel.GetUserData(out matIndex))
            {
                m_rollAudioFlags[matIndex] = wheelForRoll;

                if (wheel.surfaceType == PelvaLix.SurfaceType.Solid)
                {
                    asphaltSkid = true;
                    // Skid strength is the mean of saVol and srVol scaled by wheel load, capped at
                    // 2x; vertForce.y 5000 gives a factor of 1.5. Only Solid-surface wheels
                    // compete, and the strongest one decides the material.
                    float skidVolTry = (wheel.saVol + wheel.srVol) * 0.5f * Mathf.Min(wheel.vertForce.y * 0.0003f, 2f);
                    if (skidVolTry > skidVol)
                    {
                        skidVol = skidVolTry;
                        bestSkidMaterialIndex = matIndex;
                    }
                }
            }
        }

        // Скольжение
        if (skidVol > 0.01f)
        {
            // The clip is reassigned only when the winning material changes, so a skid that stays
            // on one material keeps its current clip.
            if (m_prevSkidMaterialIndex != bestSkidMaterialIndex)
            {
                m_prevSkidMaterialIndex = bestSkidMaterialIndex;
                if (asphaltSkid && customAsphaltSkidAudioClip)
                {
                    m_skidAudioSource.clip = customAsphaltSkidAudioClip;
                }
                else if (m_materialDataProvider)
                {
                    m_skidAudioSource.clip = m_materialDataProvider.GetMaterialDataByIndex(bestSkidMaterialIndex).tyreSkidClip;
                }
            }

            m_skidAudioSource.volume = Mathf.Clamp01(skidVol * skidTimeEcxess) * skidVolume * m_prefabVolume;

            float skidPitch = 0.9f;
            // Pitch starts at 0.9 and rises by 0.05 per unit of skidVol, reaching the 1.1 cap at
            // skidVol 4.
            skidPitch += skidVol * 0.05f;

            if (skidPitch > 1.1f)
            {
                skidPitch = 1.1f;
            }

            m_skidAudioSource.pitch = skidPitch;

            if (!m_skidAudioSource.isPlaying)
            {
                m_skidAudioSource.Play();
            }
        }
        else
        {
            // Below the 0.01 threshold the skid source is muted and stopped, but
            // m_prevSkidMaterialIndex is kept, so resuming on the same material reuses the loaded
            // clip.
            m_skidAudioSource.volume = 0;
            if (m_skidAudioSource.isPlaying)
            {
                m_skidAudioSource.Stop();
            }
        }

        // Качение
        for (int i = 0, size = m_rollAudioFlags.Length; i < size; i++)
        {
            var rollAudio = m_rollAudioSources[i];
            if (m_rollAudioFlags[i])
            {
                // A rolling source is created the first time its material is flagged and is reused
                // afterwards; when unflagged it stays alive at volume 0 until the handler is
                // disabled.
                if (!rollAudio)
                {
                    rollAudio = CarUtils.AddAudioSource("Roll", transform, audioPrefab, null, true);
                    if (m_materialDataProvider)
                    {
                        rollAudio.clip = m_materialDataProvider.GetMaterialDataByIndex(i).tyreRollClip;
                    }

                    m_rollAudioSources[i] = rollAudio;
                }

                rollAudio.volume = speedForRoll * rollVolume * m_prefabVolume;
                if (!rollAudio.isPlaying)
                {
                    rollAudio.Play();
                }
            }
            else if (rollAudio)
            {
                rollAudio.volume = 0;
                if (rollAudio.isPlaying)
                {
                    rollAudio.Stop();
                }
            }
        }
    }
}
