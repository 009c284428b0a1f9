using System.Collections.Generic;
using System.Linq;
using Game.Interface;
using Game.Math;

namespace Game.GameLogic.Objects
{
	/// <summary>
	/// A power-up attached to a player, keyed by Id. The player detaches it once DecayTime is
	/// earlier than the current time.
	/// </summary>
	public interface IAttachedPowerUp
	{
		double DecayTime { get; }
		IPowerUpKind Kind { get; }
		ulong Id { get; }
		void Update(double time, double dtime);
		void Dispose();

		void OnAttached();
		void OnDetached();
	}

	public interface ICollidableObject
	{
		Vector3 Position { get; set; }
		/// <summary>
		/// Keyed by ICollidableObject, so the keys must be comparable.
		/// </summary>
		SortedDictionary<ICollidableObject, bool> CollidingObjects { get; set; }
		void HandleCollision(ICollidableObject other, double time);
		/// <summary>
		/// Moving vector * TimeElapsed
		/// </summary>
		float CurrentMovingDistance { get; set; }
		/// <summary>
		/// Moving vector NORMALIZED (length=1) * TimeElapsed
		/// </summary>
		Vector3 CurrentMovingDirection { get; set; }
	}

	/// <summary>
	/// Kind shared by power-ups of one type: Timeout, Style and Name describe it, and Collision
	/// applies it to a player on pickup.
	/// </summary>
	public interface IPowerUpKind
	{
		double Timeout { get; }
		PowerUpStyle Style { get; }
		string Name { get; }
		/// <summary>
		/// This function is called when the powerup collides with a player
		/// </summary>
		/// <param name="src">PowerUp from which this kind is from</param>
		/// <param name="player">Player who collides</param>
		void Collision(PowerUp src, Player player, GameLogicState gl);
	}
}
