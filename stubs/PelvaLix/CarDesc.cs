// Stand-in for the PelvaLix vehicle physics SDK: the description of a car (engine, gearbox, tyres, suspension...).
using System;

namespace PelvaLix
{
    [Serializable]
    public class CarDesc
    {
        [Serializable]
        public class Engine
        {
            public float maxTorque = 260f;
            public float rpmAtMaxTorque = 4500f;
            public float revLimiter = 7000f;
            public float idleRPM = 900f;
            public float inertia = 0.2f;
            public bool useTC = true;

            public void CopyFrom(Engine other)
            {
                maxTorque = other.maxTorque;
                rpmAtMaxTorque = other.rpmAtMaxTorque;
                revLimiter = other.revLimiter;
                idleRPM = other.idleRPM;
                inertia = other.inertia;
                useTC = other.useTC;
            }
        }

        [Serializable]
        public class GearBox
        {
            public float[] gears = new float[] { 3.5f, 2.3f, 1.6f, 1.2f, 1.0f, 0.85f };
            public float reverse = 3.2f;
            public float finalDrive = 3.7f;
            public float gearShiftingDelay = 0.25f;

            public void CopyFrom(GearBox other)
            {
                gears = other.gears != null ? (float[])other.gears.Clone() : null;
                reverse = other.reverse;
                finalDrive = other.finalDrive;
                gearShiftingDelay = other.gearShiftingDelay;
            }
        }

        [Serializable]
        public class Transmission
        {
            public float clutchMaxTorque = 600f;
            public float diffLockCoef = 0.3f;
            public float transmissionLossCoef = 0.1f;
            public float diffLossCoef = 0.05f;
            public GearShiftType gearShiftType = GearShiftType.Auto;

            public void CopyFrom(Transmission other)
            {
                clutchMaxTorque = other.clutchMaxTorque;
                diffLockCoef = other.diffLockCoef;
                transmissionLossCoef = other.transmissionLossCoef;
                diffLossCoef = other.diffLossCoef;
                gearShiftType = other.gearShiftType;
            }
        }

        [Serializable]
        public class Aero
        {
            public float drag = 0.35f;
            public float frontDownforce = 0.1f;
            public float rearDownforce = 0.1f;

            public void CopyFrom(Aero other)
            {
                drag = other.drag;
                frontDownforce = other.frontDownforce;
                rearDownforce = other.rearDownforce;
            }
        }

        [Serializable]
        public class Weight
        {
            public float mass = 1300f;
            public UnityEngine.Bounds bounds = new UnityEngine.Bounds(new UnityEngine.Vector3(0f, 0.7f, 0f), new UnityEngine.Vector3(1.8f, 1.4f, 4.3f));
        }

        [Serializable]
        public class Brakes
        {
            public float maxTorque = 3000f;
        }

        [Serializable]
        public class Tyre
        {
            public float width = 225f;
            public float profile = 45f;
            public float discDiam = 17f;
            public float pressure = 2.2f;
            public float frictionMultiplier = 1f;
            public PelvaLixTuning.PelvaLixTyreType tyreType;

            public float radius
            {
                get { return discDiam * 0.0254f * 0.5f + width * 0.001f * profile * 0.01f; }
            }
        }

        [Serializable]
        public class Suspension
        {
            public float springLength = 0.2f;
            public float stiffness = 40000f;
            public float slowBump = 3000f;
            public float slowRebound = 3000f;
            public float fastBump = 1500f;
            public float fastRebound = 1500f;
            public float camber;
            public float caster;
            public float stabilizer = 5000f;
            public float ackerman;
            public float frontLock = 35f;
        }

        public Engine engine = new Engine();
        public GearBox gearBox = new GearBox();
        public Transmission transmission = new Transmission();
        public Aero aero = new Aero();
        public Weight weight = new Weight();
        public Brakes brakes = new Brakes();
        public Tyre frontTyre = new Tyre();
        public Tyre rearTyre = new Tyre();
        public Suspension frontSuspension = new Suspension();
        public Suspension rearSuspension = new Suspension();

        public CarDesc Clone()
        {
            var desc = new CarDesc();
            desc.CopyFrom(this);
            return desc;
        }

        public void CopyFrom(CarDesc other)
        {
            engine.CopyFrom(other.engine);
            gearBox.CopyFrom(other.gearBox);
            transmission.CopyFrom(other.transmission);
            aero.CopyFrom(other.aero);
            weight = new Weight { mass = other.weight.mass, bounds = other.weight.bounds };
            brakes = new Brakes { maxTorque = other.brakes.maxTorque };
            frontTyre = CopyTyre(other.frontTyre);
            rearTyre = CopyTyre(other.rearTyre);
            frontSuspension = CopySuspension(other.frontSuspension);
            rearSuspension = CopySuspension(other.rearSuspension);
        }

        private static Tyre CopyTyre(Tyre t)
        {
            return new Tyre { width = t.width, profile = t.profile, discDiam = t.discDiam, pressure = t.pressure, frictionMultiplier = t.frictionMultiplier, tyreType = t.tyreType };
        }

        private static Suspension CopySuspension(Suspension s)
        {
            return new Suspension
            {
                springLength = s.springLength, stiffness = s.stiffness, slowBump = s.slowBump, slowRebound = s.slowRebound,
                fastBump = s.fastBump, fastRebound = s.fastRebound, camber = s.camber, caster = s.caster,
                stabilizer = s.stabilizer, ackerman = s.ackerman, frontLock = s.frontLock
            };
        }
    }
}
