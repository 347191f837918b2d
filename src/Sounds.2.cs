using System;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Monocle;

namespace TowerFall
{
	public static class Sounds
	{
        private const bool LogMissing = true;

		public static void Load()
		{
			char_aim = LoadChar("AIM");
            char_aimCancel = LoadChar("AIM_CANCEL");
            char_aimDir = LoadChar("AIM_DIR");
            char_arrowGrab = LoadChar("ARROW_GRAB");
            char_arrowRecover = LoadChar("ARROW_RECOVER");
            char_die = LoadChar("DIE");
            char_dieBomb = LoadChar("DIE_BOMB");
            char_dieEnv = LoadChar("DIE_ENV");
            char_dieLaser = LoadChar("DIE_LASER");
            char_dieStomp = LoadChar("DIE_STOMP");
            char_duck = LoadChar("DUCK");
            char_fireArrow = LoadChar("FIRE_ARROW");
            char_grab = LoadChar("GRAB");
            char_jump = LoadChar("JUMP");
            char_land = LoadChar("LAND");
            char_noFire = LoadChar("NOFIRE");
            char_ready = LoadCharVaried("READY", 3);
            char_deselect = LoadChar("DESELECT");
            char_wallslide = LoadCharLooped("WALLSLIDE_LOOP");
            char_arrowCollide = new SFX("CHAR_ARROW_COLLIDE");
            char_bodyFall = new SFX("CHAR_BODYFALL");
            char_bodyPinned = new SFX("CHAR_BODYPINNED");
            char_chainClimb = new SFXVaried("CHAR_CHAINCLIMB", 4);
            char_crownFall = new SFX("CHAR_CROWNFALL");
            char_dashL = new SFX("CHAR_DASH_L");
            char_dashR = new SFX("CHAR_DASH_R");
            char_fireBombArrow = new SFX("CHAR_FIRE_BOMBARROW");
            char_fireLaser = new SFX("CHAR_FIRE_LASER");
            char_fireLaserDeflect = new SFX[7];
            for (int i = 0; i < 7; i++)
            {
                char_fireLaserDeflect[i] = new SFX("CHAR_FIRE_LASER_DEFLECT_0" + (i + 1));
            }
            char_fireLaserDeflectEnd = new SFX("CHAR_FIRE_LASER_DEFLECT_END");
            char_hatFall = new SFX("CHAR_HATFALL");
            char_reviveMain = new SFXInstanced("CHAR_REVIVE_MAIN", 4);
            char_arrowSteal = LoadChar("ARROW_STEAL");
            char_squishPop = new SFX("CHAR_SQUISH_POP");
            char_cyanDuck = new SFXVaried("CHAR_H_DUCK", 3);
            char_eSleepLoop = new SFXInstanced("CHAR_E_SLEEP_LOOP", 2);

            env_arrowStick = new SFX("ENV_ARROW_STICK");
            env_ballChain = new SFXInstanced("ENV_BALLCHAIN");
            env_ballCrash = new SFX("ENV_BALLCRASH");
            env_ballRevive = new SFX("ENV_BALLREVIVE");
            env_ballTouchArrow = new SFX("ENV_BALLTOUCH_ARROW");
            env_ballTouchJump = new SFX("ENV_BALLTOUCH_JUMP");
            env_blockSwitch = new SFXInstanced("ENV_BLOCKSWITCH_ST");
            env_debris = new SFXVaried("ENV_DEBRIS", 3);
            env_ghostBlock = new SFXInstanced("ENV_GHOSTBLOCK");
            env_lampCrash = new SFX("ENV_LAMPCRASH");
            env_lampFall = new SFX("ENV_LAMPFALL");
            env_lightning = new SFXVaried("ENV_LIGHTNING", 3);
            env_movingBlockEnd = new SFXInstanced("ENV_MOVINGBLOCK_END");
            env_movingBlockStart = new SFXInstanced("ENV_MOVINGBLOCK_START");
            env_shakyFloor = new SFXInstanced("ENV_SHAKYFLOOR", 4);
            env_shakyFloorBreak = new SFX("ENV_SHAKYFLOORBREAK");
            env_shakyFloorRevive = new SFX("ENV_SHAKYFLOORREVIVE");
            env_superBlockJump = new SFX("ENV_SUPERBLOCK_JUMP");
            env_superBlockLand = new SFX("ENV_SUPERBLOCK_LAND");
            env_deathBallChain = new SFX("ENV_DEATH_BALLCHAIN");
            env_deathSpike = new SFX("ENV_DEATH_SPIKE");
            env_deathSquish = new SFX("ENV_DEATH_SQUISH");
            env_proxBlockIn = new SFX("ENV_PROXBLOCK_IN");
            env_proxBlockOut = new SFX("ENV_PROXBLOCK_OUT");
            env_wave = new SFXVaried("ENV_WAVE", 3);
            env_greyblockStart = new SFXInstanced("ENV_GREYBLOCK_START");
            env_moonglassShatter = new SFX("ENV_MOONGLASS_SHATTER");
            env_floorFireBegin = new SFX("ENV_FLOORFIRE_BEGIN");
            env_floorFireFlare = new SFX("ENV_FLOORFIRE_FLARE");
            env_floorFireLoop = new SFXLooped("ENV_FLOORFIRE_LOOP");
            env_arrowToyChar = new SFX("ENV_ARROW_TOY_CHAR");
            env_arrowToyWall = new SFX("ENV_ARROW_TOY_WALL");
            env_twilightSkelCrumble = new SFX("ENV_TWILIGHTSKEL_CRUMBLE");
            env_sunkenDrip = new SFXVaried("ENV_SUNKENDRIP", 7);
            env_backfireMushWobbz = new SFX("ENV_BACKFIRE_MUSHWOBBZ");

            pu_bombArrow = new SFX("PU_BOMBARROW");
            pu_bombArrowExplode = new SFXInstanced("PU_BOMBARROW_EXPLODE", 10);
            pu_brambleArrow = new SFX("PU_BRAMBLEARROW");
            pu_brambleGrow = new SFXInstanced("PU_BRAMBLEGROW", 6);
            pu_brambleDisappear = new SFXInstanced("PU_BRAMBLE_DISAPPEAR", 6);
            pu_coin = new SFX("PU_COIN");
            pu_darkOrbCollect = new SFX("PU_DARKORB_COLLECT");
            pu_darkOrbCrickets = new SFXLooped("PU_DARKORB_CRICKETS_ST");
            pu_laserArrow = new SFX("PU_LASERARROW");
            pu_plus2Arrows = new SFX("PU_PLUS2ARROWS");
            pu_shadowFalls = new SFXInstanced("PU_SHADOWFALLS");
            pu_shadowRecedes = new SFXInstanced("PU_SHADOWRECEDES");
            pu_shield = new SFX("PU_SHIELD");
            pu_shieldImp = new SFX("PU_SHIELD_IMP");
            pu_timeOrb = new SFXInstanced("PU_TIMEORB_ST", 2, false);
            pu_timeReturn = new SFXInstanced("PU_TIMERETURN", 1, false);
            pu_wing = new SFX("PU_WING");
            pu_wingFly = new SFX("PU_WINGFLY");
            pu_hat = new SFX("PU_HAT");
            pu_lava = new SFX("PU_LAVA");
            pu_invisible = new SFX("PU_INVISIBLE");
            pu_spaceOrb = new SFXInstanced("PU_SPACEORB_ST", 2);
            pu_drill = new SFX("PU_DRILL");
            pu_boltArrow = new SFX("PU_BOLTARROW");
            pu_superBomb = new SFX("PU_SUPERBOMB");
            pu_superBombExplode = new SFXInstanced("PU_SUPERBOMB_EXPLODE", 4);
            pu_feather = new SFX("PU_FEATHER");
            pu_wingFlySkel = new SFX("PU_WINGFLY_SKEL");

            sfx_bombChestLoop = new SFXLooped("SFX_BOMBCHEST_LOOP");
            sfx_chestAppearBig = new SFXLooped("SFX_CHEST_APPEAR_BIG");
            sfx_chestAppearSmall = new SFXInstanced("SFX_CHEST_APPEAR_SMALL", 3);
            sfx_chestDropBig = new SFX("SFX_CHEST_DROP_BIG");
            sfx_chestDropSmall = new SFX("SFX_CHEST_DROP_SMALL");
            sfx_finalKill = new SFXInstanced("SFX_FINALKILL_ST", 1, false);
            sfx_lavaBurn = new SFXVaried("SFX_LAVA_BURN", 3);
            sfx_lavaLoop = new SFXLooped("SFX_LAVA_LOOP_ST");
            sfx_multiCoinEarned = new SFX("SFX_MULTI_COINEARNED", false);
            sfx_multiCrownEarned = new SFX("SFX_MULTI_CROWNEARNED", false);
            sfx_multiSkullEarned = new SFX("SFX_MULTI_SKULLEARNED", false);
            sfx_multiSkullNegative = new SFX("SFX_MULTI_SKULLNEGATIVE", false);
            sfx_multiStartLevel = new SFXInstanced("SFX_MULTI_STARTLEVEL_ST", 2);
            sfx_multiStartLevelControlFlyin = new SFX("SFX_MULTI_STARTLEVEL_CONTROL_FLYIN_ST");
            sfx_multiStartLevelControlFlyout = new SFX("SFX_MULTI_STARTLEVEL_CONTROL_FLYOUT_ST");
            sfx_unlockChest = new SFX("SFX_UNLOCKCHEST");
            sfx_unlockChestCoin = new SFX("SFX_UNLOCKCHEST_COIN");
            sfx_rewind = new SFXInstanced("SFX_REWIND_ST", 1, false);
            sfx_play = new SFXInstanced("SFX_PLAY", 1, false);
            sfx_countdown = new SFX("SFX_COUNTDOWN_ST");
            sfx_countdown2 = new SFX("SFX_COUNTDOWN_2_ST");
            sfx_arrowToggle = new SFX("SFX_ARROW_TOGGLE");
            sfx_burn = new SFXVaried("SFX_BURN", 3);
            sfx_collide = new SFX("SFX_COLLIDE");
            sfx_dummyImp = new SFXVaried("SFX_DUMMY_IMP", 4);
            sfx_bombMiss = new SFXVaried("SFX_BOMB_MISS", 3);
            sfx_gold = new SFX("SFX_GOLD", false);
            sfx_diamond = new SFX("SFX_DIAMOND", false);
            sfx_personal = new SFX("SFX_PERSONAL", false);
            sfx_trainingFailureTone = new SFX("SFX_TRAINING_FAILURE_TONE_ST", false);
            sfx_trainingStartLevelStone = new SFX("SFX_TRAINING_STARTLEVEL_STONE_ST", false);
            sfx_trainingStartLevelWhoosh1 = new SFX("SFX_TRAINING_STARTLEVEL_WHOOSH_1_ST", false);
            sfx_trainingStartLevelWhoosh2 = new SFX("SFX_TRAINING_STARTLEVEL_WHOOSH_2_ST", false);
            sfx_trainingFailureWhoosh1 = new SFX("SFX_TRAINING_FAILURE_WHOOSH_1_ST", false);
            sfx_trainingFailureWhoosh2 = new SFX("SFX_TRAINING_FAILURE_WHOOSH_2_ST", false);
            sfx_trainingStartLevelOut = new SFX("SFX_TRAINING_STARTLEVEL_OUT_ST", false);
            sfx_trainingSuccess = new SFX("SFX_TRAINING_SUCCESS_ST", false);
            sfx_statscreenDeaths = new SFX("SFX_STATSCREEN_DEATHS_ST", false);
            sfx_statscreenKills = new SFX("SFX_STATSCREEN_KILLS_ST", false);
            sfx_statscreenFlyin = new SFX("SFX_STATSCREEN_FLYIN_ST", false);
            sfx_statscreenReward1 = new SFX("SFX_STATSCREEN_REWARD_01", false);
            sfx_statscreenReward2 = new SFX("SFX_STATSCREEN_REWARD_02", false);
            sfx_statscreenReward3 = new SFX("SFX_STATSCREEN_REWARD_03", false);
            sfx_cursedDeath = new SFX("SFX_CURSED_DEATH");
            sfx_chainRattle = new SFXVaried("SFX_CHAIN_RATTLE", 4);
            sfx_dropDrawn = new SFX("SFX_DROPDRAWN");
            sfx_arrowDrop = new SFX("SFX_ARROWDROP");
            sfx_drillCollide = new SFX("SFX_DRILL_COLLIDE");
            sfx_drillIn = new SFXInstanced("SFX_DRILL_IN", 2);
            sfx_drillOut = new SFX("SFX_DRILL_OUT");
            sfx_icicleHit = new SFX("SFX_ICICLE_HIT");
            sfx_icicleTouch = new SFX("SFX_ICICLE_TOUCH");
            sfx_boltArrowExplode = new SFX("SFX_BOLTARROW_EXPLODE");
            sfx_boltArrowTurn = new SFX("SFX_BOLTARROW_TURN");
            sfx_gemCollect = new SFX("SFX_GEM_COLLECT");
            sfx_chestSpecAppear = new SFX("SFX_CHESTSPEC_APPEAR");
            sfx_chestSpecDrop = new SFX("SFX_CHESTSPEC_DROP");
            sfx_chestSpecOpen = new SFX("SFX_CHESTSPEC_OPEN");
            sfx_coalBurn = new SFX("SFX_COALBURN");
            sfx_miasmaLoop = new SFXLooped("SFX_MIASMA_LOOP_ST");
            sfx_gunnFreeze = new SFX("SFX_GUNN_FREEZE", false);
            sfx_bottomlessTreasure = new SFX("SFX_BOTTOMLESS_TREASURE");

            ui_click = new SFX("UI_CLICK_ST", false);
            ui_clickSpecial = new SFX("UI_CLICK_SPECIAL", false);
            ui_clickSpecialAsc = new SFX("UI_CLICK_SPECIAL_ASC", false);
            ui_clickBack = new SFX("UI_CLICKBACK_ST", false);
            ui_move1 = new SFX("UI_MOVE_1_ST", false);
            ui_move2 = new SFX("UI_MOVE_2_ST", false);
            ui_moveVersus = new SFX("UI_MOVE_VERSUS_ST", false);
            ui_moveRandMap = new SFX("UI_MOVE_RANDMAP", false);
            ui_pause = new SFX("UI_PAUSE_ST", false);
            ui_selectVersus = new SFX("UI_SELECT_VERSUS_ST", false);
            ui_startGame = new SFX("UI_STARTGAME_ST", false);
            ui_startGameType = new SFX("UI_STARTGAMETYPE_ST", false);
            ui_swipeIn = new SFX("UI_SWIPEIN_ST", false);
            ui_swipeOut = new SFX("UI_SWIPEOUT_ST", false);
            ui_characterLock = new SFX("UI_CHARACTER_LOCK", false);
            ui_characterSelectSwipeOut = new SFX("UI_CHARACTERSELECT_SWIPEOUT_ST", false);
            ui_unpause = new SFX("UI_UNPAUSE_ST", false);
            ui_mapZoom = new SFX("UI_MAP_ZOOM_ST", false);
            ui_mapSunkenCityIn = new SFX("UI_MAP_SUNKENCITY_IN_ST", false);
            ui_mapSunkenCityOut = new SFX("UI_MAP_SUNKENCITY_OUT_ST", false);
            ui_newFoeLock1 = new SFX("UI_NEWFOE_LOCK_1_ST", false);
            ui_newFoeLock2 = new SFX("UI_NEWFOE_LOCK_2_ST", false);
            ui_newFoeLock3 = new SFX("UI_NEWFOE_LOCK_3_ST", false);
            ui_newFoeMainIn = new SFX("UI_NEWFOE_MAIN_IN_ST", false);
            ui_newFoeTextIn = new SFX("UI_NEWFOE_TEXT_IN_ST", false);
            ui_newFoeTextOut = new SFX("UI_NEWFOE_TEXT_OUT_ST", false);
            ui_levelLock = new SFX("UI_LEVEL_LOCK", false);
            ui_levelUnlock = new SFX("UI_LEVEL_UNLOCK", false);
            ui_startQuest = new SFX("UI_STARTQUEST_ST", false);
            ui_diffSelect1 = new SFX("UI_DIFFSELECT_01", false);
            ui_diffSelect2 = new SFX("UI_DIFFSELECT_02", false);
            ui_subclickOn = new SFX("UI_SUBCLICK_ON", false);
            ui_subclickOff = new SFX("UI_SUBCLICK_OFF", false);

            sfx_complete1flyin = new SFX("SFX_COMPLETE_1_FLYIN", false);
            sfx_complete2arrow = new SFX("SFX_COMPLETE_2_ARROW", false);
            sfx_complete3drop = new SFX("SFX_COMPLETE_3_DROP", false);
            sfx_complete4score = new SFX("SFX_COMPLETE_4_SCORE", false);
            sfx_complete5gemTally = new SFX[6];
            for (int i = 0; i < 6; i++)
            {
                sfx_complete5gemTally[i] = new SFX("SFX_COMPLETE_5_GEMTALLY_0" + (i + 1), false);
            }
            sfx_complete5aGoldSkull = new SFX("SFX_COMPLETE_5A_GOLDSKULL", false);
            sfx_complete6timeTally = new SFX("SFX_COMPLETE_6_TIMETALLY", false);
            sfx_complete7totalScore = new SFX("SFX_COMPLETE_7_TOTALSCORE", false);
            sfx_gameOver = new SFX("SFX_GAMEOVER", false);

            sfx_waveAppear = new SFXInstanced("SFX_WAVE_APPEAR", 1, false);
            sfx_waveScale = new SFXInstanced("SFX_WAVE_SCALE", 1, false);
            sfx_waveDisappear = new SFXInstanced("SFX_WAVE_DISAPPEAR", 1, false);
            sfx_portalAppear = new SFX("SFX_PORTAL_APPEAR");
            sfx_portalSpawn = new SFX("SFX_PORTAL_SPAWN");
            sfx_portalDisappear = new SFX("SFX_PORTAL_DISAPPEAR");
            sfx_respawn1Gem = new SFX("SFX_RESPAWN_1_GEM");
            sfx_respawn2Rise = new SFX("SFX_RESPAWN_2_RISE");
            sfx_respawn3Mash1 = new SFX("SFX_RESPAWN_3_MASH_01");
            sfx_respawn3Mash2 = new SFX("SFX_RESPAWN_3_MASH_02");
            sfx_respawn3Mash3 = new SFX("SFX_RESPAWN_3_MASH_03");
            sfx_respawn4Break = new SFX("SFX_RESPAWN_4_BREAK");
            sfx_enemyKill = new SFX[6];
            for (int i = 0; i < 6; i++)
            {
                sfx_enemyKill[i] = new SFX("SFX_ENEMYKILL_0" + (i + 1), false);
            }

            sfx_devTimeFinalDummy = new SFX("SFX_DEVTIME_FINALDUMMY");
			sfx_devTimeGem = new SFX("SFX_DEVTIME_GEM");
			
            en_bombBatDeath = new SFX("EN_BOMBBAT_DEATH");
            en_bombBatSwoop = new SFX("EN_BOMBBAT_SWOOP");
            en_cultDash = new SFX("EN_CULT_DASH");
            en_cultDeath = new SFX("EN_CULT_DEATH");
            en_cultLand = new SFX("EN_CULT_LAND");
			en_cultSlashA = new SFX("EN_CULT_SLASH_A");
			en_cultSlashB = new SFX("EN_CULT_SLASH_B");
			en_cultScyDash = new SFX("EN_CULT_SCY_DASH");
			en_cultScySlashLow = new SFX("EN_CULT_SCY_SLASH_LOW");
			en_cultScySlashSide = new SFX("EN_CULT_SCY_SLASH_SIDE");
            en_eyeBatDeath = new SFX("EN_EYEBAT_DEATH");
            en_eyeBatSwoop = new SFX("EN_EYEBAT_SWOOP");
            en_ghostDeath = new SFX("EN_GHOST_DEATH");
            en_ghostDodge = new SFX("EN_GHOST_DODGE");
            en_skelDeath = new SFX("EN_SKEL_DEATH");
            en_skelDraw = new SFX("EN_SKEL_DRAW");
            en_skelJump = new SFX("EN_SKEL_JUMP");
            en_skelLand = new SFX("EN_SKEL_LAND");
            en_skelShoot = new SFX("EN_SKEL_SHOOT");
			en_skelArrowRecover = new SFX("EN_SKEL_ARROW_RECOVER");
            en_slimeDeath = new SFX("EN_SLIME_DEATH");
            en_slimeJump = new SFX("EN_SLIME_JUMP");
            en_slimeLand = new SFX("EN_SLIME_LAND");
			en_crowDeath = new SFX("EN_CROW_DEATH");
			en_crowDive1 = new SFX("EN_CROW_DIVE_1");
			en_crowDive2 = new SFX("EN_CROW_DIVE_2");
			en_crowPreDive = new SFX("EN_CROW_PREDIVE");
			en_crystalCharge = new SFX("EN_CRYSTAL_CHARGE");
			en_crystalDeath = new SFX("EN_CRYSTAL_DEATH");
			en_crystalFall = new SFX("EN_CRYSTAL_FALL");
			en_crystalFire = new SFXVaried("EN_CRYSTAL_FIRE", 4);
			en_birdmanDeath = new SFX("EN_BIRDMAN_DEATH");
			en_birdmanTornado = new SFX("EN_BIRDMAN_TORNADO");
			en_birdmanWingflap = new SFX("EN_BIRDMAN_WINGFLAP");
			en_wormBrambly = new SFX("EN_WORM_BRAMBLY");
			en_wormDeath = new SFX("EN_WORM_DEATH");
			en_greenGhostDeath = new SFX("EN_GREENGHOST_DEATH");
			en_greenGhostDodge = new SFX("EN_GREENGHOST_DODGE");
			en_moleDeath = new SFX("EN_MOLE_DEATH");
			en_moleDigIn = new SFX("EN_MOLE_DIGIN");
			en_moleDigOut = new SFX("EN_MOLE_DIGOUT");
			en_moleLand = new SFX("EN_MOLE_LAND");
			en_molePreDig = new SFX("EN_MOLE_PREDIG");
			en_moleRoll = new SFX("EN_MOLE_ROLL");
			en_moleRollEnd = new SFX("EN_MOLE_ROLL_END");
			en_moleRollImpact = new SFX("EN_MOLE_ROLLIMPACT");
			en_redSlimePreJump = new SFX("EN_REDSLIME_PREJUMP");
			en_shadowDeath = new SFX("EN_SHADOW_DEATH");
			en_shadowLand = new SFX("EN_SHADOW_LAND");
			en_shadowTransform = new SFX("EN_SHADOW_TRANSFORM");
			en_varGhostDash = new SFX("EN_VARGHOST_DASH");
			en_varGhostDie = new SFX("EN_VARGHOST_DIE");
			en_varGhostKill = new SFX("EN_VARGHOST_KILL");
			en_varGhostSpawn = new SFX("EN_VARGHOST_SPAWN");
			en_fireElementalDeath = new SFX("EN_FIREELEMENTAL_DEATH");
			en_fireElementalDodge = new SFX("EN_FIREELEMENTAL_DODGE");
			en_greenCrystalCharge = new SFX("EN_GREENCRYSTAL_CHARGE");
			en_greenCrystalDeath = new SFX("EN_GREENCRYSTAL_DEATH");
			en_greenCrystalFire = new SFX("EN_GREENCRYSTAL_FIRE");
			en_superBombBatDeath = new SFX("EN_SUPERBOMBBAT_DEATH");
			en_superBombBatSwoop = new SFX("EN_SUPERBOMBBAT_SWOOP");
			en_technoMageBounce = new SFX("EN_TECHMAGE_BOUNCE");
			en_technoMageExplode = new SFX("EN_TECHMAGE_EXPLODE");
			en_technoMageFire = new SFX("EN_TECHMAGE_FIRE");
			en_technoMageFreakout = new SFX("EN_TECHMAGE_FREAKOUT");

            sfx_cyanWarp = new SFX("SFX_CYANWARP");
            sfx_endropEyeball = new SFX("SFX_ENDROP_EYEBALL");
            sfx_endropHalo = new SFX("SFX_ENDROP_HALO");
            sfx_endropKnife = new SFX("SFX_ENDROP_KNIFE");
            sfx_endropSkull = new SFX("SFX_ENDROP_SKULL");
            sfx_endropWings = new SFX("SFX_ENDROP_WINGS");
            sfx_endropScyHandle = new SFX("SFX_ENDROP_SCYHANDLE");
			sfx_endropStaffHead = new SFX("SFX_ENDROP_STAFFHEAD");

            event_moonstoneBegin = new SFX("EVENT_MOONSTONE_BEGIN_ST", false);
            event_moonstoneChunkBy = new SFX("EVENT_MOONSTONE_CHUNKBY_ST", false);
            event_moonstoneChunkFall = new SFX("EVENT_MOONSTONE_CHUNKFALL_ST", false);
            event_moonstoneChunkOut = new SFX("EVENT_MOONSTONE_CHUNKOUT_ST", false);
            event_moonstoneShake = new SFX("EVENT_MOONSTONE_SHAKE_ST", false);
			event_whiteArcherBreak = new SFX("EVENT_WHITEARCHER_BREAK_ST", false);
			event_whiteArcherHit = new SFX("EVENT_WHITEARCHER_HIT_ST", false);
			event_whiteArcherPoof = new SFX("EVENT_WHITEARCHER_POOF_ST", false);
			event_whiteArcher_yallBeTrippin = new SFX("EVENT_WHITEARCHER_YALLBETRIPPIN", false);
			event_purpleArcher1 = new SFX("EVENT_PURPLEARCHER_1", false);
			event_purpleArcher2 = new SFX("EVENT_PURPLEARCHER_2", false);

            sfx_unlockTowerForge = new SFX("SFX_UNLOCK_TOWERFORGE", false);
            sfx_runeLight1 = new SFX("SFX_RUNELIGHT_01", false);
            sfx_runeLight2 = new SFX("SFX_RUNELIGHT_02", false);
            sfx_runeLight3 = new SFX("SFX_RUNELIGHT_03", false);
            sfx_unlockBoxOpen = new SFX("SFX_UNLOCK_BOXOPEN", false);
            sfx_unlockAscension = new SFX("SFX_UNLOCK_ASCENSION", false);
            ui_dpadInputDown = new SFX("UI_DPADINPUT_D", false);
            ui_dpadInputLeft = new SFX("UI_DPADINPUT_L", false);
            ui_dpadInputRight = new SFX("UI_DPADINPUT_R", false);
            ui_dpadInputUp = new SFX("UI_DPADINPUT_U", false);
            sfx_unlockSequenceCorrect = new SFX("SFX_UNLOCK_SEQUENCE_CORRECT", false);
            sfx_unlockSequenceIncorrect = new SFX("SFX_UNLOCK_SEQUENCE_INCORRECT", false);
            sfx_cyanIntro = new SFXInstanced("SFX_CYANINTRO", 1, false);

            boss_beam = new SFXInstanced("BOSS_BEAM");
            boss_bombThrow = new SFX("BOSS_BOMBTHROW");
            boss_crystalBreak = new SFX("BOSS_CRYSTALBREAK");
            boss_crystalShoot = new SFXInstanced("BOSS_CRYSTALSHOOT");
            boss_crystalSpawn = new SFX("BOSS_CRYSTALSPAWN");
            boss_crystalSpin = new SFX("BOSS_CRYSTALSPIN");
            boss_death = new SFXInstanced("BOSS_DEATH");
            boss_deathHeadFall = new SFX("BOSS_DEATH_HEADFALL");
            boss_disappear = new SFX("BOSS_DISAPPEAR");
            boss_headOff = new SFXInstanced("BOSS_HEADOFF");
            boss_headTransform = new SFXInstanced("BOSS_HEADTRANSFORM");
            boss_hit = new SFXVaried("BOSS_HIT", 3);
            boss_humanLaugh = new SFX("BOSS_HUMAN_LAUGH");
            boss_humanYell = new SFXVaried("BOSS_HUMAN_YELL", 3);
            boss_reappear = new SFXInstanced("BOSS_REAPPEAR");
            boss_shieldForm = new SFX("BOSS_SHIELDFORM");
            boss_shieldLeave = new SFX("BOSS_SHIELDLEAVE");

            Loaded = true;
		}

        private static SFX[] LoadChar(string suffix)
        {
            var instances = new SFX[8];
            for (int i = 0; i < 8; i++)
            {
                if (!File.Exists("Content/SFX/" + LoadPrefixes[i] + suffix + ".wav"))
                {
                    Calc.Log("!!!! Sound missing: " + LoadPrefixes[i] + suffix);
                    instances[i] = new SFXInstanced(LoadPrefixes[0] + suffix, 2);
                }
                else
                    instances[i] = new SFXInstanced(LoadPrefixes[i] + suffix, 2);
            }
            return instances;
        }

        private static SFXLooped[] LoadCharLooped(string suffix)
        {
            var instances = new SFXLooped[8];
            for (int i = 0; i < 8; i++)
            {
                if (!File.Exists("Content/SFX/" + LoadPrefixes[i] + suffix + ".wav"))
                {
                    Calc.Log("!!!! Sound missing: " + LoadPrefixes[i] + suffix);
                    instances[i] = new SFXLooped(LoadPrefixes[0] + suffix);
                }
                else
                    instances[i] = new SFXLooped(LoadPrefixes[i] + suffix);
            }
            return instances;
        }

        private static SFXInstanced[] LoadCharInstanced(string suffix, int instances)
        {
            var arr = new SFXInstanced[8];
            for (int i = 0; i < 8; i++)
            {
                if (!File.Exists("Content/SFX/" + LoadPrefixes[i] + suffix + ".wav"))
                {
                    Calc.Log("!!!! Sound missing: " + LoadPrefixes[i] + suffix);
                    arr[i] = new SFXInstanced(LoadPrefixes[0] + suffix, 2);
                }
                else
                    arr[i] = new SFXInstanced(LoadPrefixes[i] + suffix, instances);
            }
            return arr;
        }

        private static SFXVaried[] LoadCharVaried(string suffix, int amount)
        {
            var vars = new SFXVaried[8];
            for (int i = 0; i < 8; i++)
            {
                if (!File.Exists("Content/SFX/" + LoadPrefixes[i] + suffix + "_01.wav"))
                {
                    Calc.Log("!!!! Sound missing: " + LoadPrefixes[i] + suffix);
                    vars[i] = new SFXVaried(LoadPrefixes[0] + suffix, amount);
                }
                else
                    vars[i] = new SFXVaried(LoadPrefixes[i] + suffix, amount);
            }
            return vars;
        }

        public static SFX GetDeathSound(DeathCause deathType, int characterIndex, bool laser)
        {
            switch (deathType)
            {
                case DeathCause.Arrow:
                    return laser ? char_dieLaser[characterIndex] : char_die[characterIndex];
                case DeathCause.Explosion:
                    return char_dieBomb[characterIndex];
                case DeathCause.JumpedOn:
                    return char_dieStomp[characterIndex];
                case DeathCause.Brambles:
                case DeathCause.Lava:
                case DeathCause.Shock:
                case DeathCause.SpikeBall:
                case DeathCause.FallingObject:
                case DeathCause.Squish:
                case DeathCause.Curse:
                case DeathCause.Countdown:
                case DeathCause.Enemy:
                    return char_dieEnv[characterIndex];
                default:
                    throw new Exception("Death type has no sound!");
            }
        }

        //Every character object loads his audio ref from these strings
        private static readonly string[] LoadPrefixes =
		{
			"CHAR_B_",
			"CHAR_C_",
			"CHAR_D_",
			"CHAR_A_",
			"CHAR_F_",
			"CHAR_E_",
			"CHAR_H_",
			"CHAR_G_"
		};

		//Loaded
		public static bool Loaded;
		//Character sounds
		public static SFX[] char_aim;
        public static SFX[] char_aimCancel;
        public static SFX[] char_aimDir;
        public static SFX[] char_arrowGrab;
        public static SFX[] char_arrowRecover;
        public static SFX[] char_die;
        public static SFX[] char_dieBomb;
        public static SFX[] char_dieEnv;
        public static SFX[] char_dieLaser;
        public static SFX[] char_dieStomp;
        public static SFX[] char_duck;
        public static SFX[] char_fireArrow;
        public static SFX[] char_grab;
        public static SFX[] char_jump;
        public static SFX[] char_land;
        public static SFX[] char_noFire;
        public static SFXVaried[] char_ready;
        public static SFX[] char_deselect;
        public static SFXLooped[] char_wallslide;
        public static SFX char_arrowCollide;
        public static SFX char_bodyFall;
        public static SFX char_bodyPinned;
        public static SFXVaried char_chainClimb;
        public static SFX char_crownFall;
        public static SFX char_dashL;
        public static SFX char_dashR;
        public static SFX char_fireBombArrow;
        public static SFX char_fireLaser;
        public static SFX[] char_fireLaserDeflect;
        public static SFX char_fireLaserDeflectEnd;
        public static SFX char_hatFall;
        public static SFXInstanced char_reviveMain;
        public static SFX[] char_arrowSteal;
        public static SFX char_squishPop;
        public static SFXVaried char_cyanDuck;
        public static SFXInstanced char_eSleepLoop;

        public static SFX env_arrowStick;
        public static SFXInstanced env_ballChain;
        public static SFX env_ballCrash;
        public static SFX env_ballRevive;
        public static SFX env_ballTouchArrow;
        public static SFX env_ballTouchJump;
        public static SFXInstanced env_blockSwitch;
        public static SFXVaried env_debris;
        public static SFXInstanced env_ghostBlock;
        public static SFX env_lampCrash;
        public static SFX env_lampFall;
        public static SFXVaried env_lightning;
        public static SFXInstanced env_movingBlockEnd;
        public static SFXInstanced env_movingBlockStart;
        public static SFXInstanced env_shakyFloor;
        public static SFX env_shakyFloorBreak;
        public static SFX env_shakyFloorRevive;
        public static SFX env_superBlockJump;
        public static SFX env_superBlockLand;
        public static SFX env_deathBallChain;
        public static SFX env_deathSpike;
        public static SFX env_deathSquish;
        public static SFX env_proxBlockIn;
        public static SFX env_proxBlockOut;
        public static SFXVaried env_wave;
        public static SFXInstanced env_greyblockStart;
        public static SFX env_moonglassShatter;
        public static SFX env_floorFireBegin;
        public static SFX env_floorFireFlare;
        public static SFXLooped env_floorFireLoop;
        public static SFX env_arrowToyChar;
        public static SFX env_arrowToyWall;
        public static SFX env_twilightSkelCrumble;
        public static SFXVaried env_sunkenDrip;
        public static SFX env_backfireMushWobbz;

        //Powerup sounds
        public static SFX pu_bombArrow;
        public static SFXInstanced pu_bombArrowExplode;
        public static SFX pu_brambleArrow;
        public static SFXInstanced pu_brambleGrow;
        public static SFXInstanced pu_brambleDisappear;
        public static SFX pu_coin;
        public static SFX pu_darkOrbCollect;
        public static SFXLooped pu_darkOrbCrickets;
        public static SFX pu_laserArrow;
        public static SFX pu_plus2Arrows;
        public static SFXInstanced pu_shadowFalls;
        public static SFXInstanced pu_shadowRecedes;
        public static SFX pu_shield;
        public static SFX pu_shieldImp;
        public static SFXInstanced pu_timeOrb;
        public static SFXInstanced pu_timeReturn;
        public static SFX pu_wing;
        public static SFX pu_wingFly;
        public static SFX pu_hat;
        public static SFX pu_lava;
        public static SFX pu_invisible;
        public static SFX pu_spaceOrb;
        public static SFX pu_drill;
        public static SFX pu_boltArrow;
        public static SFX pu_superBomb;
        public static SFXInstanced pu_superBombExplode;
        public static SFX pu_feather;
        public static SFX pu_wingFlySkel;

        public static SFXLooped sfx_bombChestLoop;
        public static SFXLooped sfx_chestAppearBig;
        public static SFXInstanced sfx_chestAppearSmall;
        public static SFX sfx_chestDropBig;
        public static SFX sfx_chestDropSmall;
        public static SFXInstanced sfx_finalKill;
        public static SFXVaried sfx_lavaBurn;
        public static SFXLooped sfx_lavaLoop;
        public static SFX sfx_multiCoinEarned;
        public static SFX sfx_multiCrownEarned;
        public static SFX sfx_multiSkullEarned;
        public static SFX sfx_multiSkullNegative;
        public static SFXInstanced sfx_multiStartLevel;
        public static SFX sfx_multiStartLevelControlFlyin;
        public static SFX sfx_multiStartLevelControlFlyout;
        public static SFX sfx_unlockChest;
        public static SFX sfx_unlockChestCoin;
        public static SFXInstanced sfx_rewind;
        public static SFXInstanced sfx_play;
        public static SFX sfx_countdown;
        public static SFX sfx_countdown2;
        public static SFX sfx_arrowToggle;
        public static SFXVaried sfx_burn;
        public static SFX sfx_collide;
        public static SFXVaried sfx_dummyImp;
        public static SFXVaried sfx_bombMiss;
        public static SFX sfx_gold;
        public static SFX sfx_diamond;
        public static SFX sfx_personal;
        public static SFX sfx_trainingFailureTone;
        public static SFX sfx_trainingStartLevelStone;
        public static SFX sfx_trainingStartLevelWhoosh1;
        public static SFX sfx_trainingStartLevelWhoosh2;
        public static SFX sfx_trainingFailureWhoosh1;
        public static SFX sfx_trainingFailureWhoosh2;
        public static SFX sfx_trainingStartLevelOut;
        public static SFX sfx_trainingSuccess;
        public static SFX sfx_statscreenDeaths;
        public static SFX sfx_statscreenKills;
        public static SFX sfx_statscreenFlyin;
        public static SFX sfx_statscreenReward1;
        public static SFX sfx_statscreenReward2;
        public static SFX sfx_statscreenReward3;
        public static SFX sfx_cursedDeath;
        public static SFXVaried sfx_chainRattle;
        public static SFX sfx_dropDrawn;
        public static SFX sfx_arrowDrop;
        public static SFX sfx_drillCollide;
        public static SFXInstanced sfx_drillIn;
        public static SFX sfx_drillOut;
        public static SFX sfx_icicleHit;
        public static SFX sfx_icicleTouch;
        public static SFX sfx_boltArrowExplode;
        public static SFX sfx_boltArrowTurn;
        public static SFX sfx_gemCollect;
        public static SFX sfx_chestSpecAppear;
        public static SFX sfx_chestSpecDrop;
        public static SFX sfx_chestSpecOpen;
        public static SFX sfx_coalBurn;
        public static SFXLooped sfx_miasmaLoop;
        public static SFX sfx_devTimeFinalDummy;
        public static SFX sfx_devTimeGem;
        public static SFX sfx_gunnFreeze;
        public static SFX sfx_bottomlessTreasure;

        //UI sounds
        public static SFX ui_click;
        public static SFX ui_clickSpecial;
        public static SFX ui_clickSpecialAsc;
        public static SFX ui_clickBack;
        public static SFX ui_move1;
        public static SFX ui_move2;
        public static SFX ui_moveVersus;
        public static SFX ui_pause;
        public static SFX ui_selectVersus;
        public static SFX ui_startGame;
        public static SFX ui_startGameType;
        public static SFX ui_swipeIn;
        public static SFX ui_swipeOut;
        public static SFX ui_characterLock;
        public static SFX ui_characterSelectSwipeOut;
        public static SFX ui_unpause;
        public static SFX ui_mapZoom;
        public static SFX ui_mapSunkenCityIn;
        public static SFX ui_mapSunkenCityOut;
        public static SFX ui_newFoeLock1;
        public static SFX ui_newFoeLock2;
        public static SFX ui_newFoeLock3;
        public static SFX ui_newFoeMainIn;
        public static SFX ui_newFoeTextIn;
        public static SFX ui_newFoeTextOut;
        public static SFX ui_levelLock;
        public static SFX ui_levelUnlock;
        public static SFX ui_startQuest;
        public static SFX ui_diffSelect1;
        public static SFX ui_diffSelect2;
        public static SFX ui_subclickOn;
        public static SFX ui_subclickOff;
        public static SFX ui_moveRandMap;

        public static SFX sfx_complete1flyin;
        public static SFX sfx_complete2arrow;
        public static SFX sfx_complete3drop;
        public static SFX sfx_complete4score;
        public static SFX[] sfx_complete5gemTally;
        public static SFX sfx_complete5aGoldSkull;
        public static SFX sfx_complete6timeTally;
        public static SFX sfx_complete7totalScore;
        public static SFX sfx_gameOver;

        //Object sounds
        public static SFXInstanced sfx_waveAppear;
        public static SFXInstanced sfx_waveScale;
        public static SFXInstanced sfx_waveDisappear;
        public static SFX sfx_portalAppear;
        public static SFX sfx_portalSpawn;
        public static SFX sfx_portalDisappear;
        public static SFX sfx_respawn1Gem;
        public static SFX sfx_respawn2Rise;
        public static SFX sfx_respawn3Mash1;
        public static SFX sfx_respawn3Mash2;
        public static SFX sfx_respawn3Mash3;
        public static SFX sfx_respawn4Break;
        public static SFX[] sfx_enemyKill;

        //Enemy sounds
        public static SFX en_bombBatDeath;
        public static SFX en_bombBatSwoop;
        public static SFX en_cultDash;
        public static SFX en_cultDeath;
		public static SFX en_cultLand;
		public static SFX en_cultSlashA;
        public static SFX en_cultSlashB;
        public static SFX en_eyeBatDeath;
        public static SFX en_eyeBatSwoop;
        public static SFX en_ghostDeath;
        public static SFX en_ghostDodge;
        public static SFX en_skelDeath;
        public static SFX en_skelDraw;
        public static SFX en_skelJump;
		public static SFX en_skelLand;
		public static SFX en_skelShoot;
        public static SFX en_skelArrowRecover;
        public static SFX en_slimeDeath;
        public static SFX en_slimeJump;
        public static SFX en_slimeLand;
        public static SFX en_crystalCharge;
        public static SFX en_crystalDeath;
        public static SFX en_crystalFall;
        public static SFXVaried en_crystalFire;
		public static SFX en_crowDeath;
		public static SFX en_crowDive1;
		public static SFX en_crowDive2;
        public static SFX en_crowPreDive;
        public static SFX en_cultScyDash;
		public static SFX en_cultScySlashLow;
		public static SFX en_cultScySlashSide;
		public static SFX en_birdmanDeath;
		public static SFX en_birdmanTornado;
		public static SFX en_birdmanWingflap;
		public static SFX en_wormBrambly;
		public static SFX en_wormDeath;
		public static SFX en_greenGhostDeath;
		public static SFX en_greenGhostDodge;
		public static SFX en_moleDeath;
		public static SFX en_moleDigIn;
		public static SFX en_moleDigOut;
		public static SFX en_moleLand;
		public static SFX en_molePreDig;
		public static SFX en_moleRoll;
		public static SFX en_moleRollEnd;
		public static SFX en_moleRollImpact;
		public static SFX en_redSlimePreJump;
		public static SFX en_shadowDeath;
		public static SFX en_shadowLand;
		public static SFX en_shadowTransform;
		public static SFX en_varGhostDash;
		public static SFX en_varGhostDie;
		public static SFX en_varGhostKill;
		public static SFX en_varGhostSpawn;
        public static SFX en_fireElementalDeath;
        public static SFX en_fireElementalDodge;
        public static SFX en_greenCrystalCharge;
        public static SFX en_greenCrystalDeath;
        public static SFX en_greenCrystalFire;
        public static SFX en_superBombBatDeath;
        public static SFX en_superBombBatSwoop;
        public static SFX en_technoMageBounce;
        public static SFX en_technoMageExplode;
        public static SFX en_technoMageFire;
        public static SFX en_technoMageFreakout;

        //QuestBase
        public static SFX sfx_cyanWarp;
        public static SFX sfx_endropEyeball;
        public static SFX sfx_endropHalo;
        public static SFX sfx_endropSkull;
        public static SFX sfx_endropKnife;
        public static SFX sfx_endropWings;
        public static SFX sfx_endropScyHandle;
        public static SFX sfx_endropStaffHead;
        public static SFX event_moonstoneBegin;
        public static SFX event_moonstoneChunkBy;
        public static SFX event_moonstoneChunkOut;
        public static SFX event_moonstoneChunkFall;
        public static SFX event_moonstoneShake;
		public static SFX event_whiteArcherBreak;
		public static SFX event_whiteArcherHit;
		public static SFX event_whiteArcherPoof;
		public static SFX event_whiteArcher_yallBeTrippin;
		public static SFX event_purpleArcher1;
		public static SFX event_purpleArcher2;

        //Unlocks
        public static SFX sfx_unlockTowerForge;
        public static SFX sfx_runeLight1;
        public static SFX sfx_runeLight2;
        public static SFX sfx_runeLight3;
        public static SFX sfx_unlockBoxOpen;
        public static SFX sfx_unlockAscension;
        public static SFX ui_dpadInputDown;
        public static SFX ui_dpadInputLeft;
        public static SFX ui_dpadInputRight;
        public static SFX ui_dpadInputUp;
        public static SFX sfx_unlockSequenceCorrect;
        public static SFX sfx_unlockSequenceIncorrect;
        public static SFXInstanced sfx_cyanIntro;

        //Bosses
        public static SFXInstanced boss_beam;
        public static SFX boss_bombThrow;
        public static SFX boss_crystalBreak;
        public static SFXInstanced boss_crystalShoot;
        public static SFX boss_crystalSpawn;
        public static SFX boss_crystalSpin;
        public static SFXInstanced boss_death;
        public static SFX boss_deathHeadFall;
        public static SFX boss_disappear;
        public static SFXInstanced boss_headOff;
        public static SFXInstanced boss_headTransform;
        public static SFXVaried boss_hit;
        public static SFX boss_humanLaugh;
        public static SFXVaried boss_humanYell;
        public static SFXInstanced boss_reappear;
        public static SFX boss_shieldForm;
        public static SFX boss_shieldLeave;
    }
}
