/*
 * Builds the body and master prefabs for a survivor by cloning game prefabs and rewiring them.
 * CreateBodyPrefab clones the Commando body and swaps in the new model, and SetupCharacterModel
 * then wires renderers and the hurt box on that model. ClearEntityStateMachines removes the
 * inherited machines and every reference to them, after which AddMainEntityStateMachine and
 * AddEntityStateMachine add new ones and relink networking, death and hurt handling.
 * CloneDopplegangerMaster makes an AI master for the finished body; body and master are registered
 * in Content, which the content pack reads when static content loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrogozSurvivor.Modules.Characters;
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    internal static class Prefabs
    {
        /// <summary>
        /// Clones the Commando body for its motor, health, networking and state machine setup, then
        /// swaps its model for a copy of modelPrefab under the model base. The body is registered
        /// here, so callers on this path need not add it themselves.
        /// </summary>
        internal static GameObject CreateBodyPrefab(GameObject modelPrefab, BodyInfo bodyInfo)
        {
            // A missing Commando body throws, which stops the whole body setup instead of
            // producing a half-built prefab.
            GameObject commandoBody = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            if (!commandoBody)
            {
                throw new InvalidOperationException("Could not load the Commando body.");
            }

            GameObject bodyPrefab = PrefabAPI.InstantiateClone(commandoBody, bodyInfo.bodyName);
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            // The old model is destroyed before the new one goes in, so the model base holds only
            // the new model.
            if (modelLocator.modelTransform)
            {
                UnityEngine.Object.DestroyImmediate(modelLocator.modelTransform.gameObject);
            }

            // Passing false places the copy by its local position under the model base; the name
            // is reset afterwards to drop the "(Clone)" suffix Unity adds.
            GameObject model = UnityEngine.Object.Instantiate(modelPrefab, modelLocator.modelBaseTransform, false);
            model.name = modelPrefab.name;
            // SetupCharacterModel later finds the model through this reference.
            modelLocator.modelTransform = model.transform;

            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            // Names, icon, crosshair, pod and base stats come from BodyInfo; every CharacterBody
            // field not set here keeps Commando's value.
            body.baseNameToken = bodyInfo.bodyNameToken;
            body.subtitleNameToken = bodyInfo.subtitleNameToken;
            body.portraitIcon = bodyInfo.characterPortrait;
            body.bodyColor = bodyInfo.bodyColor;
            body._defaultCrosshairPrefab = bodyInfo.crosshair;
            body.preferredPodPrefab = bodyInfo.podPrefab;
            body.baseMaxHealth = bodyInfo.maxHealth;
            body.baseRegen = bodyInfo.healthRegen;
            body.baseArmor = bodyInfo.armor;
            body.baseDamage = bodyInfo.damage;
            body.baseAttackSpeed = bodyInfo.attackSpeed;
            body.baseCrit = bodyInfo.crit;
            body.baseMoveSpeed = bodyInfo.moveSpeed;
            body.baseAcceleration = bodyInfo.acceleration;
            body.baseJumpPower = bodyInfo.jumpPower;
            body.baseJumpCount = bodyInfo.jumpCount;

            CameraTargetParams cameraTargetParams = bodyPrefab.GetComponent<CameraTargetParams>();
            if (cameraTargetParams)
            {
                // A new camera params asset replaces Commando's, with only the ideal position set:
                // a cameraParamsDepth of -10 gives (0, 0, -10).
                CharacterCameraParams cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
                cameraParams.name = bodyInfo.bodyName + "CameraParams";
                cameraParams.data.idealLocalCameraPos = new Vector3(0f, 0f, bodyInfo.cameraParamsDepth);
                cameraTargetParams.cameraParams = cameraParams;
            }

            Content.AddCharacterBodyPrefab(bodyPrefab);
            return bodyPrefab;
        }

        /// <summary>
        /// Renderers are found by child name in the model's ChildLocator; a name it lacks is skipped.
        /// The hurt box is the "MainHurtbox" capsule on the body root, found in the body's own
        /// ChildLocator, and becomes the body's main hurt box.
        /// </summary>
        internal static CharacterModel SetupCharacterModel(GameObject bodyPrefab, CustomRendererInfo[] customInfos)
        {
            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            GameObject model = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            // An existing CharacterModel on the model is reused and has its body and renderer list
            // overwritten.
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            if (!characterModel)
            {
                characterModel = model.AddComponent<CharacterModel>();
            }
            characterModel.body = body;
            characterModel.autoPopulateLightInfos = true;

            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();
            for (int i = 0; i < customInfos.Length; i++)
            {
                // Without a ChildLocator on the model every renderer lookup fails, so each entry
                // is logged and skipped.
                Transform child = childLocator ? childLocator.FindChild(customInfos[i].childName) : null;
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer)
                {
                    Log.Error("Drogoz model has no renderer named " + customInfos[i].childName + ".");
                    continue;
                }

                // A material given in the info replaces the renderer's own.
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = customInfos[i].material ? customInfos[i].material : renderer.sharedMaterial,
                    ignoreOverlays = customInfos[i].ignoreOverlays
                });
            }
            // The list replaces any previous one, in customInfos order minus the skipped entries.
            characterModel.baseRendererInfos = rendererInfos.ToArray();

            ChildLocator bodyLocator = bodyPrefab.GetComponent<ChildLocator>();
            // Without a ChildLocator on the body or a "MainHurtbox" child, the hurt box setup is
            // skipped entirely.
            Transform hurtboxTransform = bodyLocator ? bodyLocator.FindChild("MainHurtbox") : null;
            if (hurtboxTransform)
            {
                HurtBoxGroup hurtBoxGroup = model.GetComponent<HurtBoxGroup>();
                if (!hurtBoxGroup)
                {
                    hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
                }

                // The hurt box is put on the entityPrecise layer and gets a HurtBox component if
                // it has none.
                hurtboxTransform.gameObject.layer = LayerIndex.entityPrecise.intVal;
                HurtBox hurtBox = hurtboxTransform.GetComponent<HurtBox>();
                if (!hurtBox)
                {
                    hurtBox = hurtboxTransform.gameObject.AddComponent<HurtBox>();
                }
                hurtBox.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
                hurtBox.isBullseye = true;
                hurtBox.hurtBoxGroup = hurtBoxGroup;
                hurtBox.indexInGroup = 0;
                // The group holds exactly this one hurt box at index 0, and the bullseye count of
                // 1 matches its isBullseye flag.
                hurtBoxGroup.hurtBoxes = new[] { hurtBox };
                hurtBoxGroup.mainHurtBox = hurtBox;
                hurtBoxGroup.bullseyeCount = 1;
            }

            return characterModel;
        }

        /// <summary>
        /// Also clears every reference other components keep to the removed machines.
        /// </summary>
        internal static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            // DestroyImmediate removes each machine at once, so later GetComponents calls in the
            // same setup no longer see them.
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
            {
                UnityEngine.Object.DestroyImmediate(machine);
            }

            NetworkStateMachine networkStateMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkStateMachine)
            {
                // Empty arrays rather than null, because AddEntityStateMachine appends to these
                // arrays.
                networkStateMachine.stateMachines = Array.Empty<EntityStateMachine>();
            }

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
            {
                deathBehavior.deathStateMachine = null;
                deathBehavior.idleStateMachine = Array.Empty<EntityStateMachine>();
            }

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt)
            {
                setStateOnHurt.targetStateMachine = null;
                setStateOnHurt.idleStateMachine = Array.Empty<EntityStateMachine>();
            }
        }

        /// <summary>
        /// The main machine is the one death and crowd control put into their states.
        /// </summary>
        internal static EntityStateMachine AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            // The main machine is left out of both idle lists, since death and hurt put it into
            // their own states instead.
            EntityStateMachine machine = AddEntityStateMachine(bodyPrefab, machineName, mainStateType, initialStateType, false, false);

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
            {
                deathBehavior.deathStateMachine = machine;
            }

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt)
            {
                setStateOnHurt.targetStateMachine = machine;
            }

            return machine;
        }

        /// <summary>
        /// A null state type means Idle. addToHurt and addToDeath make crowd control and death put
        /// this machine into Idle.
        /// </summary>
        internal static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType, bool addToHurt, bool addToDeath)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            // A null state type becomes Idle, so AddEntityStateMachine(body, "Weapon", null, null,
            // true, false) makes a machine that starts and rests in Idle.
            machine.mainStateType = new SerializableEntityStateType(mainStateType ?? typeof(Idle));
            machine.initialStateType = new SerializableEntityStateType(initialStateType ?? typeof(Idle));

            NetworkStateMachine networkStateMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkStateMachine)
            {
                // Append builds a new array, so machines appear in the order they were added; the
                // existing array has to be non-null, which ClearEntityStateMachines ensures.
                networkStateMachine.stateMachines = networkStateMachine.stateMachines.Append(machine).ToArray();
            }

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (addToHurt && setStateOnHurt)
            {
                setStateOnHurt.idleStateMachine = setStateOnHurt.idleStateMachine.Append(machine).ToArray();
            }

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (addToDeath && deathBehavior)
            {
                deathBehavior.idleStateMachine = deathBehavior.idleStateMachine.Append(machine).ToArray();
            }

            return machine;
        }

        /// <summary>
        /// Copies "{masterToCopy}MonsterMaster", so the clone drives the body with that survivor's AI.
        /// </summary>
        internal static GameObject CloneDopplegangerMaster(GameObject bodyPrefab, string masterName, string masterToCopy)
        {
            // A masterToCopy of "Merc" loads "Prefabs/CharacterMasters/MercMonsterMaster". Unlike
            // CreateBodyPrefab, a missing source is logged and returns null, so callers have to
            // check the result.
            GameObject source = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/" + masterToCopy + "MonsterMaster");
            if (!source)
            {
                Log.Error("Could not load the " + masterToCopy + " master to copy for " + masterName + ".");
                return null;
            }

            // The true argument asks PrefabAPI to register the clone for networking; pointing
            // bodyPrefab at the new body makes the copied AI spawn and drive it.
            GameObject master = PrefabAPI.InstantiateClone(source, masterName, true);
            master.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            Content.AddMasterPrefab(master);
            return master;
        }
    }
}
