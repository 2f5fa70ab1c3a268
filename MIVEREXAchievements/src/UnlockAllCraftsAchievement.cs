/*
 * Achievement for unlocking every recipe up to the current max tier. It caches the result, which
 * Init computes and each recipe-unlocked event recomputes, so CheckState does no scan.
 */
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.Achievements
{
	[CreateAssetMenu(menuName = "Modules/Achievements/UnlockAllCraftsAchievement", fileName = "UnlockAllCraftsAchievement")]
	public class UnlockAllCraftsAchievement : AchievementBase
	{
		private bool _finished;

		public override void Init()
		{
			ItemsController.OnRecipeUnlocked.AddListener(OnRecipeUnlocked);
			_finished = AreAllRecipesUnlocked();
		}

		public override void Deinit()
		{
			// Deinit must pair with Init so the event stops calling this instance once it is
			// destroyed.
			ItemsController.OnRecipeUnlocked.RemoveListener(OnRecipeUnlocked);
		}

		public override bool CheckState()
		{
			return _finished;
		}

		private bool AreAllRecipesUnlocked()
		{
			foreach (var recipe in ItemDatabase.RecipesDatabase.ItemRecipes)
			{
				// Recipes above MaxTier are skipped, so they never block completion.
				if (recipe.Tier > ItemsController.MaxTier)
					continue;

				if (!ItemsController.HasUnlockedRecipe(recipe))
					return false;
			}

			return true;
		}

		private void OnRecipeUnlocked(ItemRecipe e)
		{
			_finished = AreAllRecipesUnlocked();
		}
	}
}
