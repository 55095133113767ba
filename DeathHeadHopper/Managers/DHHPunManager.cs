using System.Linq;
using DeathHeadHopper.Abilities;
using DeathHeadHopper.DeathHead;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace DeathHeadHopper.Managers
{
	public class DHHPunManager : MonoBehaviourPun
	{
		internal static string hostVersion = string.Empty;
		internal static string localVersion = string.Empty;

		public static DHHPunManager instance { get; private set; }

		protected void Awake()
		{
			instance = this;

			EnsurePhotonView();
		}

		internal void EnsurePhotonView()
		{
			if (!TryGetComponent<PhotonView>(out var photonView))
				photonView = gameObject.AddComponent<PhotonView>();

			photonView.ViewID = 745;
		}

		/// <summary>
		/// Run a remote check to get the host version of DHH
		/// </summary>
		internal void VersionCheck()
		{
			localVersion = $"{DeathHeadHopper.Version}";
			DeathHeadHopper.Logger.LogInfo($"DeathHeadHopper version: {localVersion}");

			// Save host version, host shouldn't store version from RPCs
			if (SemiFunc.IsMasterClientOrSingleplayer())
				hostVersion = localVersion;

			// Do RPC call to get remote version, no need to do it if we are in singleplayer
			if (!SemiFunc.IsMultiplayer() || PhotonNetwork.PlayerList.Length == 1) return;

			if (SemiFunc.IsMasterClient())
				photonView.RPC(nameof(VersionCheckRPC), RpcTarget.Others, localVersion);
			else
				photonView.RPC(nameof(VersionCheckRPC), RpcTarget.MasterClient, localVersion);
		}

		/// <summary>
		/// RPC that runs version checks
		/// </summary>
		[PunRPC]
		internal void VersionCheckRPC(string remoteVersion, PhotonMessageInfo info)
		{
			string localVersion = DeathHeadHopper.Version.ToString();

			if (!SemiFunc.IsMasterClientOrSingleplayer())
			{
				hostVersion = remoteVersion;

				if (localVersion != remoteVersion)
				{
					DeathHeadHopper.Logger.LogWarning($"Master client has a different version of DeathHeadHopper! Local version: {localVersion}, Remote version: {remoteVersion}");
				}
			}
			else // if host
			{
				Player sender = info.Sender;

				if (localVersion != remoteVersion)
				{
					DeathHeadHopper.Logger.LogWarning($"Player {sender.NickName} has a different version of DeathHeadHopper! Local version: {localVersion}, Remote version: {remoteVersion}");
				}
			}
		}
		/// <summary>
		/// Runs on the host: takes the ability's energy cost from that player's head, and has the owner's
		/// client raise the ability's m_AbilityUsedLocal.
		/// </summary>
		internal void AbilityUsed(string steamID, AbilityBase ability)
		{
			DeathHeadController controller = GameDirector.instance.PlayerList.FirstOrDefault(x => x.steamID == steamID)?.playerDeathHead?.GetComponent<DeathHeadController>();
			controller?.abilityEnergyHandler.DecreaseEnergy(ability.EnergyCost);

			if (SemiFunc.IsMultiplayer())
				photonView.RPC(nameof(AbilityUsedRPC), RpcTarget.All, steamID, ability.AbilityName);
			else
				AbilityUsedRPC(steamID, ability.AbilityName);
		}

		[PunRPC]
		internal void AbilityUsedRPC(string steamID, string abilityName)
		{
			if (PlayerAvatar.instance.steamID != steamID)
				return;

			AbilityBase ability = DHHAbilityManager.abilities.FirstOrDefault(x => x.AbilityName == abilityName);
			ability?.m_AbilityUsedLocal.Invoke(ability);
		}

		/// <summary>
		/// Raises that player's head charge or head power level by one on every client.
		/// </summary>
		internal void UpgradeHead(string steamID, bool headCharge)
		{
			if (SemiFunc.IsMultiplayer())
				photonView.RPC(nameof(UpgradeHeadRPC), RpcTarget.All, steamID, headCharge);
			else
				UpgradeHeadRPC(steamID, headCharge);
		}

		[PunRPC]
		internal void UpgradeHeadRPC(string steamID, bool headCharge)
		{
			var levels = headCharge ? DHHStatsManager.instance.headChargeUpgrades : DHHStatsManager.instance.headPowerUpgrades;
			levels.TryGetValue(steamID, out int level);
			DHHStatsManager.instance.SetUpgrade(levels, steamID, level + 1);
		}

		/// <summary>
		/// Places the attic shelves, whose item volumes the add-on's items use, in the shop.
		/// </summary>
		internal void LoadShopAtticShelves()
		{
			if (!SemiFunc.RunIsShop() || !DHHConfigManager.itemsAppearInShop.Value || DHHShopManager.shopAtticShelvesPrefab == null || DHHShopManager.shopAtticShelves != null)
				return;

			DHHShopManager.shopAtticShelves = Instantiate(DHHShopManager.shopAtticShelvesPrefab);
		}
	}
}
